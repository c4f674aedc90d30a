/*
 * Merges notifications keyed by their single measurement uuid. Replace infos become new
 * notifications, and each must reference exactly one measurement. A created notification whose
 * measurement matches an existing one is combined with it through the merge delegate and reported
 * as updated; otherwise it is inserted. Delete infos are ignored, and existing notifications with
 * no matching created one stay out of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy
{
    /// <summary>
    /// This strategy merges existing notifications based on their measurement uuid relation with the supplied merge infos. As such it assumes every
    /// notification is related to one and only one measurement.
    /// It deletes every notification that is related to an inspected measurement.
    /// </summary>
    public class MergeByMeasurementUuidStrategy : INotificationMergeStrategy
    {
        private readonly CreateNotification _CreateNotification;
        private readonly MergeNotification _MergeNotification;

        private MergeByMeasurementUuidStrategy(CreateNotification createNotification, MergeNotification mergeNotification)
        {
            _CreateNotification = createNotification ?? throw new ArgumentNullException(nameof(createNotification));
            _MergeNotification = mergeNotification ?? throw new ArgumentNullException(nameof(mergeNotification));
        }

        public static INotificationMergeStrategy Create(CreateNotification createNotification, MergeNotification mergeNotification)
        {
            return new MergeByMeasurementUuidStrategy(createNotification, mergeNotification);
        }

        /// <summary>
        /// The merge delegate keeps the existing uuid and creation time but otherwise takes the
        /// newly created notification.
        /// </summary>
        public static INotificationMergeStrategy AlwaysReplace(CreateNotification createNotification)
        {
            return new MergeByMeasurementUuidStrategy(createNotification, UseCreatedNotification);
        }

        private static bool HasSingleMeasurementUuid(Core.Notification.Notification notification)
        {
            // The null-conditional access makes a null array compare unequal to 1, so it fails
            // validation instead of throwing.
            return notification.MeasurementUuids?.Length == 1;
        }

        private static Guid GetMeasurementUuid(Core.Notification.Notification notification)
        {
            // Only meaningful for single-uuid notifications; an empty array yields Guid.Empty.
            return notification.MeasurementUuids.FirstOrDefault();
        }

        private static Core.Notification.Notification UseCreatedNotification(Core.Notification.Notification existingNotification, Core.Notification.Notification createdNotification)
        {
            createdNotification.Uuid = existingNotification.Uuid;
            createdNotification.Created = existingNotification.Created;

            return createdNotification;
        }

        private static void Validate(IEnumerable<Core.Notification.Notification> createdNotifications)
        {
            if (!createdNotifications.All(HasSingleMeasurementUuid))
            {
                throw new MergeNotificationsFailedException("Every notification must be associated with one and only one measurement.");
            }
        }

        public NotificationMergeResult Merge(IReadOnlyCollection<Core.Notification.Notification> existingNotifications, IEnumerable<INotificationMergeInfo> notificationMergeInfos)
        {
            // ToList runs the create delegate exactly once per Replace info, so the lookups and
            // the inserted list share the same instances.
            var createdNotifications = notificationMergeInfos
                .Where(i => i.MergeInfoType == NotificationMergeInfoType.Replace)
                .Select(i => _CreateNotification(i))
                .ToList();

            // Validation runs before the lookups are built, so they are keyed by each created
            // notification's only measurement uuid.
            Validate(createdNotifications);

            // ToDictionary throws ArgumentException if two notifications share a key. Existing
            // notifications are not validated, so only their first uuid is used.
            var existingNotificationsLookup = existingNotifications.ToDictionary(GetMeasurementUuid);
            var createdNotificationsLookup = createdNotifications.ToDictionary(GetMeasurementUuid);

            // Deferred: the merge delegate runs while AddRange enumerates, after the inserts are
            // added. Example: existing E {m1}, created C1 {m1} and C2 {m2} gives E merged with C1
            // as updated, and C2 as inserted.
            var updatedNotifications = existingNotifications
                .Where(existing => createdNotificationsLookup.ContainsKey(GetMeasurementUuid(existing)))
                .Select(existing => _MergeNotification(existing, createdNotificationsLookup[GetMeasurementUuid(existing)]));

            var insertedNotifications = createdNotifications
                .Where(created => !existingNotificationsLookup.ContainsKey(GetMeasurementUuid(created)));

            var result = new NotificationMergeResult();

            result.InsertedNotifications.AddRange(insertedNotifications);
            result.UpdatedNotifications.AddRange(updatedNotifications);

            return result;
        }
    }
}
