using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Oscillation;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Trend;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

/// <summary>
///     Creates a scan strategy.
/// </summary>
internal interface IScanStrategyFactory<T> where T : IMeasurementPattern
{
    /// <summary>
    ///     Creates the scan strategy.
    /// </summary>
    IScanStrategy<T> Create();
}
