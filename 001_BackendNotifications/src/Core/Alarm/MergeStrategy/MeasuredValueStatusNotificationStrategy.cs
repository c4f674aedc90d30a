/*
 * Merges notifications so that each characteristic's measured value maps to one notification,
 * working on a copy of the existing list. Merge infos are applied in order. A Replace keeps the
 * first matching notification, rewrites its measurement uuids and deletes the other matches, or
 * creates a new notification when nothing matches. A Delete strips the info's measurements and
 * removes notifications left with none. All steps share the working list, so later infos see
 * earlier changes, and the notification objects themselves are modified in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy
{
    /// <summary>
    /// This strategy assures that, for every characteristic, there is only one notification associated with
    /// its measured value. This is useful if the measured value status is used as notification condition
    /// because the notification content doesn't change in this case.
    /// E.g. measurements containing a nok value for the same characteristic should only trigger one notification,
    /// because the miss reason cannot be determined reliably.
    /// </summary>
    public class MeasuredValueStatusNotificationStrategy : INotificationMergeStrategy
    {
        private readonly CreateNotification _CreateNotification;

        public MeasuredValueStatusNotificationStrategy(CreateNotification createNotification)
        {
            _CreateNotification = createNotification ?? throw new ArgumentNullException(nameof(createNotification));
        }

        /// <summary>
        /// Example: working notifications A {m1} and B {m2}, info {m1, m2}. Both match, so A
        /// becomes {m1, m2} and is marked updated, while B's uuid goes to the deletions and B
        /// leaves the working list.
        /// </summary>
        private void ReplaceNotifications(ICollection<Core.Notification.Notification> allNotifications, INotificationMergeInfo mergeInfo, NotificationMergeResult mergeResult)
        {
            var existingNotifications = GetMatchingNotifications(allNotifications, mergeInfo);
            if (existingNotifications.Count == 0)
            {
                // no existing notifications -> simply create a new one
                var createdNotification = _CreateNotification(mergeInfo);
                mergeResult.InsertedNotifications.Add(createdNotification);
                // Adding to the working list lets later Replace infos for the same measurements
                // reuse this notification instead of creating another.
                allNotifications.Add(createdNotification);
            }
            else
            {
                // use an existing notification
                // delete all additional existing notifications
                var notification = existingNotifications.First();
                // SetEquals ignores order and duplicates, so an unchanged set keeps the
                // notification out of the updates and leaves its timestamp as it was.
                if (!notification.MeasurementUuids.ToHashSet().SetEquals(mergeInfo.MeasurementUuids))
                {
                    notification.MeasurementUuids = mergeInfo.MeasurementUuids.ToArray();
                    notification.SyncTimestamp = DateTimeOffset.UtcNow;
                    // Keeps the same notification from being listed twice when several infos touch
                    // it.
                    if (!mergeResult.UpdatedNotifications.Contains(notification))
                    {
                        mergeResult.UpdatedNotifications.Add(notification);
                    }
                }

                foreach (var n in existingNotifications.Skip(1))
                {
                    mergeResult.DeletedNotifications.Add(n.Uuid);
                    allNotifications.Remove(n);
                }
            }
        }

        /// <summary>
        /// Example: A {m1, m2} with info {m1} becomes {m2} and is marked updated. With info {m1,
        /// m2} it becomes empty, is deleted and is removed from the working list.
        /// </summary>
        private static void DeleteNotifications(ICollection<Core.Notification.Notification> allNotifications, INotificationMergeInfo mergeInfo, NotificationMergeResult mergeResult)
        {
            // The matches come back as a materialized list, so removing items from the working
            // list inside this loop does not disturb the iteration.
            foreach (var existingNotification in GetMatchingNotifications(allNotifications, mergeInfo))
            {
                existingNotification.MeasurementUuids = existingNotification.MeasurementUuids.Except(mergeInfo.MeasurementUuids).ToArray();

                if (existingNotification.MeasurementUuids.Length == 0)
                {
                    mergeResult.DeletedNotifications.Add(existingNotification.Uuid);
                    allNotifications.Remove(existingNotification);
                }
                else
                {
                    existingNotification.SyncTimestamp = DateTimeOffset.UtcNow;
                    if (!mergeResult.UpdatedNotifications.Contains(existingNotification))
                    {
                        mergeResult.UpdatedNotifications.Add(existingNotification);
                    }
                }
            }
        }

        private static IReadOnlyCollection<Core.Notification.Notification> GetMatchingNotifications(IEnumerable<Core.Notification.Notification> allNotifications, INotificationMergeInfo info)
        {
            // Single requires exactly one characteristic uuid on both the notification and the
            // info, otherwise it throws InvalidOperationException. Distinct collapses a
            // notification that matched through several measurements. The result follows the
            // info's measurement order, which decides which match Replace keeps.
            return info.MeasurementUuids
                .SelectMany(uuid => allNotifications.Where(n =>
                    n.CharacteristicUuids.Single() == info.CharacteristicUuids.Single() &&
                    n.MeasurementUuids.Contains(uuid)
                ))
                .Distinct()
                .ToList();
        }

        public NotificationMergeResult Merge(IReadOnlyCollection<Core.Notification.Notification> existingNotifications, IEnumerable<INotificationMergeInfo> notificationMergeInfos)
        {
            var workingNotifications = existingNotifications.ToList();

            var result = new NotificationMergeResult();

            foreach (var mergeInfo in notificationMergeInfos)
            {
                switch (mergeInfo.MergeInfoType)
                {
                    case NotificationMergeInfoType.Replace:
                        ReplaceNotifications(workingNotifications, mergeInfo, result);
                        break;
                    case NotificationMergeInfoType.Delete:
                        DeleteNotifications(workingNotifications, mergeInfo, result);
                        break;
                    default:
                        // Any merge info type other than Replace or Delete aborts the whole merge.
                        throw new InvalidOperationException($"{mergeInfo.MergeInfoType} is not valid.");
                }
            }

            return result;
        }
    }
}
