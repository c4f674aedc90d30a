/*
 * Wraps a domain attribute as an alarm-rule IAttribute, recording its key, a type tag and a value.
 * The tag is picked from the runtime type of the raw value, and that tag decides where the value
 * is read from.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.InspectionData;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.InspectionData
{
    public class Attribute : IAttribute
    {
        public Attribute(Domain.Data.Attributes.Attribute attribute)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException(nameof(attribute));
            }

            Key = attribute.Key;

            // Type patterns match the boxed raw value; a null raw value matches no case and so
            // ends up tagged String.
            switch (attribute.RawValue)
            {
                case int _:
                    AttributeType = AttributeType.Int;
                    Value = attribute.RawValue;
                    break;
                case double _:
                    AttributeType = AttributeType.Double;
                    Value = attribute.RawValue;
                    break;
                case DateTime _:
                    AttributeType = AttributeType.DateTime;
                    Value = attribute.RawValue;
                    break;
                case CatalogEntry _:
                    AttributeType = AttributeType.CatalogEntry;
                    // Catalog entries and all unmatched values take the domain attribute's Value
                    // instead of its RawValue.
                    Value = attribute.Value;
                    break;
                default:
                    AttributeType = AttributeType.String;
                    Value = attribute.Value;
                    break;
            }
        }

        /// <summary>
        /// Builds a Double attribute directly from a key and a number, with no domain attribute
        /// involved.
        /// </summary>
        public Attribute(ushort key, double value)
        {
            Key = key;
            AttributeType = AttributeType.Double;
            Value = value;
        }

        public ushort Key { get; }

        public AttributeType AttributeType { get; }

        public object Value { get; }
    }
}
