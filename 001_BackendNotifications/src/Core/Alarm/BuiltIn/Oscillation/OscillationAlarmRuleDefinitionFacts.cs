/*
 * Holds the oscillation length setting's default and minimum; both are 14, so the default is the
 * lowest allowed value.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Oscillation;

internal static class OscillationAlarmRuleDefinitionFacts
{
    public const int MinimalOscillationLengthPropertyDefault = 14;
    public const int MinimalOscillationLengthPropertyMinimum = 14;
}
