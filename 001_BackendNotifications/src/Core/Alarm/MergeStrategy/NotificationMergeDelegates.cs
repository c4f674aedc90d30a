/*
 * Callbacks for a merge: one builds a notification from a merge info, and the other combines an
 * existing notification with a newly built one.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy;

public delegate Notification.Notification CreateNotification(INotificationMergeInfo notificationMergeInfo);

public delegate Notification.Notification MergeNotification(
    Notification.Notification existingNotification,
    Notification.Notification createdNotification
);
