/*
 * Base for business events. Each event carries a uuid, a type, a creation time and a set of
 * key/value properties. Subclasses build the property array in their constructors and read values
 * back through the typed getters, which cast whatever GetPropertyValue returns. ToString renders a
 * header line followed by one line per property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent
{
    /// <summary>
    ///     Base class for business events
    /// </summary>
    public abstract class BusinessEvent : IBusinessEvent
    {
        /// <summary>
        /// These casts demand the exact stored type. A missing key gives null, so the Guid and int
        /// getters throw NullReferenceException while the array and string getters return null. A
        /// value of another type throws InvalidCastException.
        /// </summary>
        protected Guid GetPropertyValueAsUuid(string propertyName)
        {
            return (Guid)GetPropertyValue(propertyName);
        }

        protected Guid[] GetPropertyValueAsUuidList(string propertyName)
        {
            return (Guid[])GetPropertyValue(propertyName);
        }

        protected int GetPropertyValueAsInt(string propertyName)
        {
            return (int)GetPropertyValue(propertyName);
        }

        protected string GetPropertyValueAsString(string propertyName)
        {
            return (string)GetPropertyValue(propertyName);
        }

        protected BusinessEvent(BusinessEventType type, Guid uuid, DateTime created, BusinessEventProperty[] properties)
        {
            Uuid = uuid;
            Type = type;
            Created = created;
            Properties = properties;
        }

        public Guid Uuid { get; }

        public BusinessEventType Type { get; }

        public DateTime Created { get; }

        public IReadOnlyCollection<BusinessEventProperty> Properties { get; }

        public object GetPropertyValue(string propertyName)
        {
            // Properties are searched in order and the first matching key wins. With no match,
            // FirstOrDefault returns a default struct whose Value is null.
            return Properties.FirstOrDefault(p => p.Key == propertyName).Value;
        }

        public override string ToString()
        {
            var sb = new StringBuilder()
                .Append($"[{Uuid}] {Type} - {Created}");

            if (Properties.Any())
            {
                sb.AppendLine()
                    .AppendLine("Properties:")
                    .Append(string.Join(Environment.NewLine, Properties.Select(v => $"{v.Key}: {ValueToString(v.Value)}")));
            }

            return sb.ToString();
        }

        /// <summary>
        /// A Guid array prints as a bracketed, comma-separated list, so two ids become "[id1,
        /// id2]"; a null value prints as &lt;null&gt;.
        /// </summary>
        private static string ValueToString(object value)
        {
            if (value is Guid[] list)
                return $"[{string.Join(", ", list.Select(id => id.ToString()))}]";
            return value?.ToString() ?? "<null>";
        }
    }
}
