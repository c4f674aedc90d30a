/*
 * Holds the trend length setting's default and minimum, both 6, so the default is the lowest
 * allowed value, plus a gap limit of 15.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Trend;

internal static class TrendAlarmRuleDefinitionFacts
{
    public const int MinimalTrendLengthPropertyDefault = 6;
    public const int MinimalTrendLengthPropertyMinimum = 6;
    public const int MaxMeasuredValueGap = 15;
}
