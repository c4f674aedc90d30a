/*
 * Binds each known event property key to its value type, so a raw property value can be read with
 * a typed cast instead of a repeated string literal. The keys match the literals that the event
 * classes write and that BusinessEventExtensions reads.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent
{
    /// <summary>
    ///     Typed implementation of the serialized properties of a event
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PropertyDefinition<T>
    {
        /// <summary>
        /// Internal, so only this assembly can create definitions, and the static list below is the
        /// set of known keys.
        /// </summary>
        internal PropertyDefinition(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public T ToTypedValue(object value)
        {
            // A plain cast: a null value throws for the Guid and int definitions, and a value of
            // the wrong type throws InvalidCastException.
            return (T)value;
        }
    }

    /// <summary>
    ///     Definition of all known event properties
    /// </summary>
    public static class PropertyDefinitions
    {
        public static readonly PropertyDefinition<Guid> ParentPartUuid = new PropertyDefinition<Guid>("parentPartUuid");
        public static readonly PropertyDefinition<Guid[]> Parts = new PropertyDefinition<Guid[]>("partUuids");
        public static readonly PropertyDefinition<Guid[]> Characteristics = new PropertyDefinition<Guid[]>("characteristicUuids");
        public static readonly PropertyDefinition<Guid[]> Measurements = new PropertyDefinition<Guid[]>("measurementUuids");
        public static readonly PropertyDefinition<int> DeleteCount = new PropertyDefinition<int>("deleteCount");
        public static readonly PropertyDefinition<string> OldPath = new PropertyDefinition<string>("oldPath");
        public static readonly PropertyDefinition<string> NewPath = new PropertyDefinition<string>("newPath");
    }
}
