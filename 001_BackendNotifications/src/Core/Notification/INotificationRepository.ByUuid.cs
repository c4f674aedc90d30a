/*
 * Declares the repository operations that address notifications by Guid, each taking the user name
 * the call acts for: bulk create and update, single and paged lookup, per-user status changes, and
 * bulk deletion that returns a count.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification
{
    using NotificationService.NotificationFilter;

    public partial interface INotificationRepository
    {
        void CreateNotifications(IEnumerable<Notification> notifications, string userName);

        Notification GetNotification(Guid notificationUuid, string userName);

        IEnumerable<Notification> GetNotificationsByUuid(IEnumerable<Guid> notificationUuids, string userName, NotificationsPageKey pageKey);

        void UpdateNotifications(IEnumerable<Notification> notifications, string userName);

        void UpdateUserStatus(Guid notificationUuid, string userName, NotificationUserStatus status);

        int DeleteNotifications(IEnumerable<Guid> notificationUuids, string userName);

        /// <summary>
        /// The since bound is nullable, so callers may omit it when listing the ids of deleted
        /// notifications.
        /// </summary>
        IEnumerable<Guid> GetDeletedNotifications(DateTime? since, string userName);
    }
}
