/*
 * Describes one merge input: whether it replaces or deletes, and which measurement and
 * characteristic uuids it concerns.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy;

public interface INotificationMergeInfo
{
    NotificationMergeInfoType MergeInfoType { get; }

    IList<Guid> MeasurementUuids { get; }

    IList<Guid> CharacteristicUuids { get; }
}
