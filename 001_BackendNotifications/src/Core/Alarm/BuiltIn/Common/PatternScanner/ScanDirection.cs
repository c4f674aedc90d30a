namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

/// <summary>
///     Direction in which the scan should be done.
/// </summary>
public enum ScanDirection
{
    /// <summary>Direction left with regard to the seed measurement.</summary>
    Left,

    /// <summary>Direction right with regard to the seed measurement.</summary>
    Right
}
