/*
 * Lowercase keys naming the minimum, maximum and format constraints on alarm rule settings.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;

public static class WellKnownAdditionalConstraintsKeys
{
    public const string Minimum = "minimum";
    public const string Maximum = "maximum";
    public const string Format = "format";
}
