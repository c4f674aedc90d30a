/*
 * Merges existing notifications with a set of merge infos into one NotificationMergeResult that
 * lists inserted, updated and deleted notifications.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy;

public interface INotificationMergeStrategy
{
    NotificationMergeResult Merge(
        IReadOnlyCollection<Notification.Notification> existingNotifications,
        IEnumerable<INotificationMergeInfo> notificationMergeInfos
    );
}
