using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;

/// <summary>
///     Returns a text localized for the given culture.
/// </summary>
public delegate string LocalizeDelegate(CultureInfo culture);
