using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

/// <summary>
///     Defines a scan strategy.
/// </summary>
public interface IScanStrategy<T> where T : IMeasurementPattern
{
    /// <summary>
    ///     Evaluates the given measurement and iterates into the given direction.
    /// </summary>
    /// <returns>
    ///     Returns true when the scanner can continue iterate into the given direction.
    /// </returns>
    bool EvaluateMeasurement(DataMeasurement nextMeasurement, ScanDirection direction);

    /// <summary>
    ///     Creates the scan result.
    /// </summary>
    /// <returns>
    ///     A <see cref="PatternScanResult{T}" /> containing a pattern instance when search criteria was met, otherwise empty.
    /// </returns>
    PatternScanResult<T> CreateResult();
}
