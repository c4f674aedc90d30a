namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;

/// <summary>
///     Tendency of a value.
/// </summary>
public enum ValueTendency
{
    /// <summary>
    /// None is zero, so an unset tendency defaults to None.
    /// </summary>
    None = 0,
    Ascending = 1,
    Descending = 2
}
