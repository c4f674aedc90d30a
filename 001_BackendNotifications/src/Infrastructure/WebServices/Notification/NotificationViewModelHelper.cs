/*
 * Maps core notifications into the notification service GET view models and turns typed property
 * values into JSON-friendly primitives. It also offers small conversions for page keys and
 * priority strings. CreateGetViewModel sends each property through CreatePropertyGetViewModel,
 * which relies on every boxed value matching its declared data type.
 */
using System;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Notifications;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Notification
{
    public static class NotificationViewModelHelper
    {
        #region methods

        /// <summary>
        /// Copies AfterUuid and Limit unchanged into the core page-key type.
        /// </summary>
        public static NotificationsPageKey ToNotificationsPageKey(this NotificationService.NotificationsPageKey pageKey)
        {
            return new NotificationsPageKey(pageKey.AfterUuid, pageKey.Limit);
        }

        #endregion

        #region Get methods

        /// <summary>
        /// Priority travels as its enum name, and the uuid collections are copied into arrays. The
        /// three state enums collapse to booleans that are true only for Read, Marked and Changed.
        /// </summary>
        public static NotificationService.NotificationGetViewModel CreateGetViewModel(this Core.Notification.Notification notification)
        {
            return new NotificationService.NotificationGetViewModel
            {
                Uuid = notification.Uuid,
                Created = notification.Created,
                SyncTimestamp = notification.SyncTimestamp,
                AlarmRuleUuid = notification.AlarmRuleUuid,
                Type = notification.Type,
                Subject = notification.Subject,
                Message = notification.Message,
                Source = notification.Source,
                Priority = notification.Priority.ToString(),
                PartUuids = notification.PartUuids.ToArray(),
                CharacteristicUuids = notification.CharacteristicUuids.ToArray(),
                MeasurementUuids = notification.MeasurementUuids.ToArray(),
                Properties = notification.Properties.Select(CreatePropertyGetViewModel).ToArray(),
                IsRead = notification.ReadState == NotificationService.ReadState.Read,
                IsMarked = notification.MarkState == NotificationService.MarkState.Marked,
                IsChanged = notification.ChangeState == NotificationService.ChangeState.Changed
            };
        }

        /// <summary>
        /// Each case unboxes to the exact declared type, so a mismatched value throws
        /// InvalidCastException; a boxed long under Integer, for example, fails the int cast.
        /// DateTime values are shifted to UTC and written in round-trip form, so 18:45:15+07:00
        /// becomes '…T11:45:15.0000000+00:00'.
        /// </summary>
        private static NotificationService.NotificationPropertyGetViewModel CreatePropertyGetViewModel(NotificationProperty property)
        {
            object value = null;

            switch (property.DataType)
            {
                case NotificationService.NotificationPropertyDataType.String:
                    value = (string)property.Value;
                    break;
                case NotificationService.NotificationPropertyDataType.Integer:
                    value = (int)property.Value;
                    break;
                case NotificationService.NotificationPropertyDataType.Numeric:
                    value = (double)property.Value;
                    break;
                case NotificationService.NotificationPropertyDataType.DateTime:
                    value = ((DateTimeOffset) property.Value).ToUniversalTime()
                        .ToString("o", CultureInfo.InvariantCulture);
                    break;
                case NotificationService.NotificationPropertyDataType.Boolean:
                    value = (bool) property.Value;
                    break;
                // A data type without a case here stops the whole notification mapping with
                // InvalidOperationException.
                default:
                    throw new InvalidOperationException($"Unknown property type: {property.DataType}");
            }

            return new NotificationService.NotificationPropertyGetViewModel
            {
                Key = property.Key,
                DataType = property.DataType.ToString(),
                Value = value
            };
        }

        #endregion

        /// <summary>
        /// Parses a priority name into the alarm service enum through EnumParser.
        /// </summary>
        public static AlarmService.Priority ToPriority(this string priority)
        {
            return EnumParser<AlarmService.Priority>.Parse(priority);
        }
    }
}
