using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

/// <summary>
///     Scans a measurement pattern.
/// </summary>
public interface IPatternScanner<T> where T : IMeasurementPattern
{
    /// <summary>
    ///     Scans a pattern by using the given measurement as seed.
    /// </summary>
    /// <remarks>
    ///     The given measurement is automatically included in the scan when matching the conditions.
    /// </remarks>
    /// <returns>
    ///     A result containing the pattern details when the pattern conditions where met.
    /// </returns>
    PatternScanResult<T> ScanPattern(Guid measurementUuid);
}
