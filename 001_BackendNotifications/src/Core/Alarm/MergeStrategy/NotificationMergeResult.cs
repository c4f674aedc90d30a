using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy
{
    /// <summary>
    /// Outcome of a merge: notifications to insert, notifications to update, and uuids to delete.
    /// The lists start empty and are get-only, so callers add to them instead of replacing them.
    /// </summary>
    public class NotificationMergeResult
    {
        /// <summary>
        /// Information about the newly inserted notifications.
        /// </summary>
        public List<Core.Notification.Notification> InsertedNotifications { get; } = new List<Core.Notification.Notification>();

        /// <summary>
        /// Information about the updated notifications.
        /// </summary>
        public List<Core.Notification.Notification> UpdatedNotifications { get; } = new List<Core.Notification.Notification>();

        /// <summary>
        /// The uuids of the deleted notifications.
        /// </summary>
        public List<Guid> DeletedNotifications { get; } = new List<Guid>();

        public static NotificationMergeResult Empty = new NotificationMergeResult();
    }
}
