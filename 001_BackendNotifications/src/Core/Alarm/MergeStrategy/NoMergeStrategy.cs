/*
 * Strategy that ignores existing notifications and turns each Replace merge info into a newly
 * inserted notification; Delete infos produce nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy
{
    /// <summary>
    /// This strategy does not bother about any existing notifications and simply creates new notifications based on the supplied merge infos.
    /// </summary>
    public class NoMergeStrategy : INotificationMergeStrategy
    {
        private readonly CreateNotification _CreateNotification;

        public NoMergeStrategy(CreateNotification createNotification)
        {
            _CreateNotification = createNotification ?? throw new ArgumentNullException(nameof(createNotification));
        }

        /// <summary>
        /// With no Replace infos the result is empty, and existing notifications are never updated
        /// or deleted.
        /// </summary>
        public NotificationMergeResult Merge(IReadOnlyCollection<Core.Notification.Notification> existingNotifications, IEnumerable<INotificationMergeInfo> notificationMergeInfos)
        {
            var mergeResult = new NotificationMergeResult();

            // This is a deferred query, so the create delegate runs once per Replace info while
            // AddRange enumerates it, not here.
            var createdNotifications = notificationMergeInfos
                .Where(info => info.MergeInfoType == NotificationMergeInfoType.Replace)
                .Select(info => _CreateNotification(info));

            mergeResult.InsertedNotifications.AddRange(createdNotifications);

            return mergeResult;
        }
    }
}
