using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.MeasurementNotificationService;

/// <summary>
///     Service which provides functionality to create, update and delete notifications which are referencing measurements
/// </summary>
public interface IMeasurementNotificationService
{
    /// <summary>
    ///     Returns all measurement notification that references the given measurements and characteristic
    /// </summary>
    IEnumerable<Notification.Notification> ReadNotifications(
        IEnumerable<Guid> referencedMeasurements,
        Guid referencedCharacteristic);
}
