/*
 * Defines the notification record shared by the repository and the web services, plus enums for
 * delivery channels and property value types. Subject, Message and Properties are fixed at
 * construction, while every other member is settable, and the Guid arrays start empty rather than
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification
{
    public enum NotificationType
    {
        Email,
        Taskbar,
        Push
    }

    public enum NotificationDataType
    {
        String,
        Integer,
        Double,
        DateTime,
        Bool
    }

    public class Notification
    {
        public Notification(string subject, string message, IEnumerable<NotificationProperty> properties)
        {
            Subject = subject;
            Message = message;
            // A null sequence becomes an empty array, and ToArray copies the input, so later
            // changes to the caller's collection are not seen here.
            Properties = properties?.ToArray() ?? new NotificationProperty[0];
        }

        /// <summary>
        /// Every new instance gets a fresh Guid unless a caller assigns one.
        /// </summary>
        public Guid Uuid { get; set; } = Guid.NewGuid();

        public Guid AlarmRuleUuid { get; set; }

        public string Type { get; set; }

        public string Subject { get; }

        public string Message { get; }

        public string Source { get; set; }

        public AlarmService.Priority Priority { get; set; }

        public DateTimeOffset Created { get; set; }

        public DateTimeOffset SyncTimestamp { get; set; }

        public Guid[] PartUuids { get; set; } = new Guid[0];

        public Guid[] CharacteristicUuids { get; set; } = new Guid[0];

        public Guid[] MeasurementUuids { get; set; } = new Guid[0];

        public IReadOnlyCollection<NotificationProperty> Properties { get; }

        public NotificationService.ReadState ReadState { get; set; }

        public NotificationService.MarkState MarkState { get; set; }

        public NotificationService.ChangeState ChangeState { get; set; }

        public override string ToString()
        {
            return $"{Uuid} '{Subject}'";
        }
    }
}
