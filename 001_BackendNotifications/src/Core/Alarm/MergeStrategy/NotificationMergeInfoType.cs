/*
 * Tells whether a merge info replaces or deletes the notifications it concerns.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy;

public enum NotificationMergeInfoType
{
    Replace,
    Delete
}
