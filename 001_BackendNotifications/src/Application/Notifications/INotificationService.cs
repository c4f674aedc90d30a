using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Notification;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Notifications;

/// <summary>
///     Service for handling<see cref="Notification" />s.
/// </summary>
public interface INotificationService
{
    /// <summary>
    ///     Retrieves current synchronization info
    /// </summary>
    SynchronizationInformation SynchronizationInformation();

    /// <summary>
    /// Returns notifications matching the condition, limited to the page selected by pageKey.
    /// </summary>
    IEnumerable<Notification> GetNotifications(
        NotificationService.NotificationFilter.NotificationCondition notificationCondition,
        NotificationsPageKey pageKey
    );

    /// <summary>
    ///     Gets the specified notification.
    /// </summary>
    /// <param name="notificationUuid">The notification uuid to identify the notification.</param>
    Notification GetNotification(Guid notificationUuid);

    /// <summary>
    ///     Sets the user status (read, mark, change).
    /// </summary>
    /// <param name="notificationUuid">The notification uuid to identify the notification.</param>
    /// <param name="readState">The read state.</param>
    /// <param name="markState">The mark state.</param>
    /// <param name="changeState">The version read state.</param>
    void SetNotificationUserStatus(
        Guid notificationUuid,
        NotificationService.ReadState readState,
        NotificationService.MarkState markState,
        NotificationService.ChangeState changeState);

    /// <summary>
    /// Deletes the notifications with the given uuids and returns an int count.
    /// </summary>
    int DeleteNotifications(IEnumerable<Guid> notificationUuids);
    /// <summary>
    /// Returns uuids of deleted notifications; since is nullable and may be omitted.
    /// </summary>
    IEnumerable<Guid> GetDeletedNotifications(DateTime? since);
}
