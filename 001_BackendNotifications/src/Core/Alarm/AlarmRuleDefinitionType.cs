namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;

/// <summary>
///     Represents whether the alarm rule is built-in or was defined by the user.
/// </summary>
public enum AlarmRuleDefinitionType
{
    /// <summary>
    /// BuiltIn is value zero, so it is the enum default.
    /// </summary>
    BuiltIn,

    Scripted
}
