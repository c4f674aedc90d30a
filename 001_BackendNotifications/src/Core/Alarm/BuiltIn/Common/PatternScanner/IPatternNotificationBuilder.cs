using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.MeasurementNotificationService;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

/// <summary>
///     Builds the notification for the given measurement pattern.
/// </summary>
internal interface IPatternNotificationBuilder<in T> where T : IMeasurementPattern
{
    /// <summary>
    ///     Creates a notification resulting from the given pattern.
    /// </summary>
    Notification.Notification Create(T pattern, Guid characteristicUuid);
}
