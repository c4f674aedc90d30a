/*
 * Translates property data types between the core NotificationPropertyDataType and the ORM
 * NotificationDataType through a single two-way map that serves both directions.
 * NotificationExtensions.ToMappingNotificationProperties calls ToMapping for each property row it
 * writes.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Mapping;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService;
using NotificationDataType = Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Mapping.NotificationDataType;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
    internal static class NotificationPropertyDataTypeExtensions
    {
        /// <summary>
        /// Six pairs, each matching by name. A data type added to either enum must be listed here
        /// as a pair to convert in both directions.
        /// </summary>
        private static readonly IBidiDictionary<NotificationPropertyDataType, NotificationDataType> Map
            = new BidiDictionary<NotificationPropertyDataType, NotificationDataType>(new Dictionary<NotificationPropertyDataType, NotificationDataType>
              {
                  { NotificationPropertyDataType.Guid, NotificationDataType.Guid },
                  { NotificationPropertyDataType.Numeric, NotificationDataType.Numeric },
                  { NotificationPropertyDataType.Integer, NotificationDataType.Integer },
                  { NotificationPropertyDataType.DateTime, NotificationDataType.DateTime },
                  { NotificationPropertyDataType.Boolean, NotificationDataType.Boolean },
                  { NotificationPropertyDataType.String, NotificationDataType.String }
              });

        public static NotificationDataType ToMapping(this NotificationPropertyDataType dataType)
        {
            return Map[dataType];
        }

        public static NotificationPropertyDataType ToCore(this NotificationDataType mappingDataType)
        {
            return Map[mappingDataType];
        }
    }
}
