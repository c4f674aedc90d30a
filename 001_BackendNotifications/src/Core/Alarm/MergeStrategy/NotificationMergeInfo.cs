/*
 * Mutable merge instruction. Its type is fixed at construction, while the uuid lists start empty
 * and callers fill them; only the lists' contents can change, not the lists themselves.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy
{
    public class NotificationMergeInfo : INotificationMergeInfo
    {
        public IList<Guid> MeasurementUuids { get; } = new List<Guid>();

        public IList<Guid> CharacteristicUuids { get; } = new List<Guid>();

        public NotificationMergeInfo(NotificationMergeInfoType mergeInfoType)
        {
            MergeInfoType = mergeInfoType;
        }

        public NotificationMergeInfoType MergeInfoType { get; }
    }
}
