using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;

/// <summary>
///     Service for creating notifications.
/// </summary>
public interface INotificationService
{
    /// <summary>
    ///     Create a collection of notifications.
    /// </summary>
    /// <param name="notifications">A collection of notifications to create.</param>
    void CreateNotifications(IEnumerable<Notification.Notification> notifications);

    /// <summary>
    /// Reads notifications matching the given condition. Unlike the application notification
    /// service, it takes no page key, so the caller does not control paging.
    /// </summary>
    IEnumerable<Notification.Notification> ReadNotifications(NotificationService.NotificationFilter.NotificationCondition notificationCondition);

    /// <summary>
    ///     Updates the collection of specified notifications.
    /// </summary>
    /// <param name="notifications">The notifications to update.</param>
    void UpdateNotifications(IEnumerable<Notification.Notification> notifications);

    /// <summary>
    ///     Deletes the specified notifications.
    /// </summary>
    /// <param name="notificationUuids">The notification uuids to delete.</param>
    void DeleteNotifications(IEnumerable<Guid> notificationUuids);
}
