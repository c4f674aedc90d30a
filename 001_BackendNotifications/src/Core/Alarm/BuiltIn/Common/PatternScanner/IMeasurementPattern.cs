using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

/// <summary>
///     Represents a measurement pattern.
/// </summary>
public interface IMeasurementPattern
{
    /// <summary>
    ///     Gets the seed measurements for this pattern.
    /// </summary>
    IReadOnlyList<DataMeasurement> PatternMeasurements { get; }
}
