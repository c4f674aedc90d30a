/*
 * Converts notifications between the core domain model and the ORM mapping rows used to store
 * them. ToCore builds one core notification from a notification row plus its property, part,
 * characteristic and measurement rows. The ToMapping methods go the other way: they split a core
 * notification into one notification row and child rows that carry a given notificationId. Read,
 * mark and change states go through static two-way maps, so each enum pair is declared once and
 * serves both directions. Priorities, property data types and single properties are converted by
 * the sibling extension classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Mapping;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
    internal static class NotificationExtensions
    {
        /// <summary>
        /// Two-way map between core and ORM read states. ToMapping indexes it with the core enum
        /// and ToCore with the ORM enum, so a new member in either enum needs one pair here to
        /// convert both ways.
        /// </summary>
        private static readonly IBidiDictionary<NotificationService.ReadState, NotificationReadStatus> ReadStateMap
            = new BidiDictionary<NotificationService.ReadState, NotificationReadStatus>(new Dictionary<NotificationService.ReadState, NotificationReadStatus>
            {
                { NotificationService.ReadState.Unread, NotificationReadStatus.Unread }, { NotificationService.ReadState.Read, NotificationReadStatus.Read }
            });

        /// <summary>
        /// Same pattern for mark states, pairing Unmarked and Marked by name.
        /// </summary>
        private static readonly IBidiDictionary<NotificationService.MarkState, NotificationMarkStatus> MarkStateMap
          = new BidiDictionary<NotificationService.MarkState, NotificationMarkStatus>(new Dictionary<NotificationService.MarkState, NotificationMarkStatus>
          {
                { NotificationService.MarkState.Unmarked, NotificationMarkStatus.Unmarked }, { NotificationService.MarkState.Marked, NotificationMarkStatus.Marked }
          });

        /// <summary>
        /// Same pattern for change states, pairing NotChanged and Changed by name.
        /// </summary>
        private static readonly IBidiDictionary<NotificationService.ChangeState, NotificationChangeStatus> ChangeStateMap
           = new BidiDictionary<NotificationService.ChangeState, NotificationChangeStatus>(new Dictionary<NotificationService.ChangeState, NotificationChangeStatus>
           {
                { NotificationService.ChangeState.NotChanged, NotificationChangeStatus.NotChanged }, { NotificationService.ChangeState.Changed, NotificationChangeStatus.Changed }
           });

        /// <summary>
        /// Rebuilds a core notification from one row and its child rows. Nothing here filters the
        /// children by id, so the caller must pass only the rows that belong to this notification.
        /// </summary>
        public static Core.Notification.Notification ToCore(this Orm.Model.Notifications.Mapping.Notification mappingNotification,
            IEnumerable<Orm.Model.Notifications.Mapping.NotificationProperty> mappingNotificationProperties, IEnumerable<NotificationPart> notificationParts,
            IEnumerable<NotificationCharacteristic> notificationCharacteristics, IEnumerable<NotificationMeasurement> notificationMeasurements)
        {
            // Deferred: each property's ToCore runs only when the Notification constructor or a
            // later reader enumerates this sequence.
            var properties = mappingNotificationProperties.Select(p => p.ToCore());

            // The DateTimeOffset constructor takes its offset from each stored DateTime's Kind. A
            // Utc value gives offset zero, while a Local or Unspecified one gets the machine's
            // local offset. The Uuid lists are copied with ToArray, so they no longer depend on
            // the sequences passed in.
            return new Core.Notification.Notification(mappingNotification.Subject, mappingNotification.Message, properties)
            {
                Uuid = mappingNotification.Uuid,
                AlarmRuleUuid = mappingNotification.AlarmRuleUuid,
                Type = mappingNotification.Type,
                Source = mappingNotification.Source,
                Priority = mappingNotification.Priority.ToCore(),
                Created = new DateTimeOffset(mappingNotification.Created),
                SyncTimestamp = new DateTimeOffset(mappingNotification.Modified),
                PartUuids = notificationParts.Select(p => p.PartUuid).ToArray(),
                CharacteristicUuids = notificationCharacteristics.Select(c => c.CharacteristicUuid).ToArray(),
                MeasurementUuids = notificationMeasurements.Select(m => m.MeasurementUuid).ToArray(),
                ChangeState = mappingNotification.ChangeStatus.ToCore(),
                ReadState = mappingNotification.ReadStatus.ToCore(),
                MarkState = mappingNotification.MarkStatus.ToCore()
            };
        }

        /// <summary>
        /// Turns each core property into a row tied to notificationId and converts its DataType
        /// through NotificationPropertyDataTypeExtensions. ToList builds all rows at once, so later
        /// changes to the Properties collection do not reach them.
        /// </summary>
        public static ICollection<Orm.Model.Notifications.Mapping.NotificationProperty> ToMappingNotificationProperties(this Core.Notification.Notification notification, int notificationId)
        {
            return notification.Properties.Select(notificationProperty => new Orm.Model.Notifications.Mapping.NotificationProperty
            {
                NotificationID = notificationId,
                DataType = notificationProperty.DataType.ToMapping(),
                Key = notificationProperty.Key,
                Value = notificationProperty.Value
            }).ToList();
        }

        /// <summary>
        /// Builds the notification row. The user name is not part of the core model and comes from
        /// the caller. Both timestamps are stored as UTC through UtcDateTime, and SyncTimestamp
        /// goes into Modified, which is the field ToCore reads it back from.
        /// </summary>
        public static Orm.Model.Notifications.Mapping.Notification ToMapping(this Core.Notification.Notification notification, string userName)
        {
            return new Orm.Model.Notifications.Mapping.Notification
            {
                Uuid = notification.Uuid,
                UserName = userName,
                AlarmRuleUuid = notification.AlarmRuleUuid,
                Type = notification.Type,
                Subject = notification.Subject,
                Message = notification.Message,
                Source = notification.Source,
                Priority = notification.Priority.ToMapping(),
                Created = notification.Created.UtcDateTime,
                Modified = notification.SyncTimestamp.UtcDateTime,
                ChangeStatus = notification.ChangeState.ToMapping(),
                ReadStatus = notification.ReadState.ToMapping(),
                MarkStatus = notification.MarkState.ToMapping()
            };
        }

        /// <summary>
        /// Returns one link row per part Uuid, or an empty sequence when PartUuids is null. The
        /// Select is lazy, so rows are built each time the result is enumerated, reading PartUuids
        /// at that moment. For example, two part Uuids and notificationId 7 yield two rows, both
        /// with NotificationID 7.
        /// </summary>
        public static IEnumerable<NotificationPart> ToMappingNotificationPart(this Core.Notification.Notification notification, int notificationId)
        {
            if (notification.PartUuids == null)
            {
                return Enumerable.Empty<NotificationPart>();
            }

            return notification.PartUuids.Select(partUuid => new NotificationPart
            {
                NotificationID = notificationId,
                PartUuid = partUuid
            });
        }

        /// <summary>
        /// Same shape for characteristics: a null CharacteristicUuids gives no rows, otherwise one
        /// lazily built row per Uuid.
        /// </summary>
        public static IEnumerable<NotificationCharacteristic> ToMappingNotificationCharacteristic(this Core.Notification.Notification notification, int notificationId)
        {
            if (notification.CharacteristicUuids == null)
            {
                return Enumerable.Empty<NotificationCharacteristic>();
            }

            return notification.CharacteristicUuids.Select(charUuid => new NotificationCharacteristic
            {
                NotificationID = notificationId,
                CharacteristicUuid = charUuid
            });
        }
   
        /// <summary>
        /// Same shape for measurements: a null MeasurementUuids gives no rows, otherwise one lazily
        /// built row per Uuid.
        /// </summary>
        public static IEnumerable<NotificationMeasurement> ToMappingNotificationMeasurement(this Core.Notification.Notification notification, int notificationId)
        {
            if (notification.MeasurementUuids == null)
            {
                return Enumerable.Empty<NotificationMeasurement>();
            }

            return notification.MeasurementUuids.Select(measurementUuid => new NotificationMeasurement
            {
                NotificationID = notificationId,
                MeasurementUuid = measurementUuid
            });
        }

        /// <summary>
        /// Indexes the read-state map with the core key; the ToCore overload below indexes the same
        /// map with the ORM value.
        /// </summary>
        public static NotificationReadStatus ToMapping(this NotificationService.ReadState state)
        {
            return ReadStateMap[state];
        }

        public static NotificationService.ReadState ToCore(this NotificationReadStatus mappingStatus)
        {
            return ReadStateMap[mappingStatus];
        }

        /// <summary>
        /// Mark-state pair, working through MarkStateMap in the same way as the read-state pair.
        /// </summary>
        public static NotificationMarkStatus ToMapping(this NotificationService.MarkState state)
        {
            return MarkStateMap[state];
        }

        public static NotificationService.MarkState ToCore(this NotificationMarkStatus mappingStatus)
        {
            return MarkStateMap[mappingStatus];
        }

        /// <summary>
        /// Change-state pair, working through ChangeStateMap in the same way.
        /// </summary>
        public static NotificationChangeStatus ToMapping(this NotificationService.ChangeState state)
        {
            return ChangeStateMap[state];
        }

        public static NotificationService.ChangeState ToCore(this NotificationChangeStatus mappingStatus)
        {
            return ChangeStateMap[mappingStatus];
        }
    }
}
