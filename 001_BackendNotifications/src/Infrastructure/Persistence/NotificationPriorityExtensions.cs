/*
 * Translates alarm priorities between the core AlarmService.Priority enum and the ORM
 * NotificationPriority enum. It uses one two-way map, which both ToMapping and ToCore index, so
 * the two directions stay consistent.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Mapping;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
    internal static class NotificationPriorityExtensions
    {
        /// <summary>
        /// One pair differs by name: core Normal is stored as Medium and read back as Normal. The
        /// other three pairs match by name.
        /// </summary>
        private static readonly IBidiDictionary<AlarmService.Priority, NotificationPriority> Map
            = new BidiDictionary<AlarmService.Priority, NotificationPriority>(new Dictionary<AlarmService.Priority, NotificationPriority>
            {
                { AlarmService.Priority.Critical, NotificationPriority.Critical },
                { AlarmService.Priority.High, NotificationPriority.High },
                { AlarmService.Priority.Normal, NotificationPriority.Medium },
                { AlarmService.Priority.Low, NotificationPriority.Low }
            });

        public static NotificationPriority ToMapping(this AlarmService.Priority priority)
        {
            return Map[priority];
        }

        public static AlarmService.Priority ToCore(this NotificationPriority priority)
        {
            return Map[priority];
        }
    }
}
