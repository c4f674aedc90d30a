/*
 * Identifiers of the filter and specific categories that alarm rule settings are grouped under.
 */
using System.Collections.Immutable;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;

public static class WellKnownCategoryIds
{
    public const string Filter = "PiWeb.ConfigCategory.Filter";
    public const string Specific = "PiWeb.ConfigCategory.Specific";
}
