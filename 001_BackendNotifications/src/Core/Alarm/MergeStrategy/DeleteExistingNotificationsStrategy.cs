/*
 * Decorator strategy: the inner strategy first computes inserts, updates and deletions, then the
 * uuid of every existing notification is appended to the deletions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy
{
    /// <summary>
    /// This strategy deletes all existing notifications and creates new ones based on the supplied merge infos.
    /// </summary>
    public class DeleteExistingNotificationsStrategy : INotificationMergeStrategy
    {
        private readonly INotificationMergeStrategy _InnerMergeStrategy;

        /// <summary>
        /// The constructor is private, so instances come only from Create; a null inner strategy is
        /// rejected here.
        /// </summary>
        private DeleteExistingNotificationsStrategy(INotificationMergeStrategy innerMergeStrategy)
        {
            _InnerMergeStrategy = innerMergeStrategy ?? throw new ArgumentNullException(nameof(innerMergeStrategy));
        }

        public static INotificationMergeStrategy Create(INotificationMergeStrategy innerMergeStrategy)
        {
            return new DeleteExistingNotificationsStrategy(innerMergeStrategy);
        }

        public NotificationMergeResult Merge(IReadOnlyCollection<Core.Notification.Notification> existingNotifications, IEnumerable<INotificationMergeInfo> notificationMergeInfos)
        {
            // The existing notifications and merge infos are passed through unchanged, so the
            // inner strategy sees the same inputs it would see without the decorator.
            var mergeResult = _InnerMergeStrategy.Merge(existingNotifications, notificationMergeInfos);

            // Runs after the inner merge. With no existing notifications, the inner result is
            // returned unchanged.
            mergeResult.DeletedNotifications.AddRange(
                existingNotifications.Select(n => n.Uuid)
            );

            return mergeResult;
        }
    }
}
