namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;

/// <summary>
///     Represents the status of an alarm rule.
/// </summary>
public enum AlarmRuleStatus
{
    /// <summary>
    /// Active is value zero, so it is the default status.
    /// </summary>
    Active,

    Inactive
}
