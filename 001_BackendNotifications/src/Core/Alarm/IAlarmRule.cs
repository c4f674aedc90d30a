using System;
using System.Collections.Immutable;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;

/// <summary>
///     An alarm rule that can be applied to an event.
/// </summary>
public interface IAlarmRule
{
    /// <summary>
    ///     Gets the UUID.
    /// </summary>
    Guid Uuid { get; }

    /// <summary>
    ///     Gets the name of the rule.
    /// </summary>
    string Name { get; }

    /// <summary>
    ///     Gets the owner of the rule.
    /// </summary>
    string Owner { get; }

    /// <summary>
    ///     Gets the UUID of the part on which the rule is applied.
    /// </summary>
    Guid PartUuid { get; }

    /// <summary>
    ///     Gets the application logic of the alarm rule.
    /// </summary>
    IAlarmRuleDefinition Rule { get; }

    /// <summary>
    ///     Gets the current status of the alarm rule.
    /// </summary>
    AlarmRuleStatus Status { get; }

    /// <summary>
    ///     Gets the current culture.
    /// </summary>
    CultureInfo Language { get; }

    /// <summary>
    ///     Gets the configuration of the alarm rule.
    /// </summary>
    IImmutableDictionary<string, PropertyValue> PropertyConfiguration { get; }

    /// <summary>
    ///     Processes the incoming event with the given alarm rule.
    /// </summary>
    /// <param name="sourceBusinessEvent">The event to process.</param>
    /// <param name="serviceFactory">A service factory containing the required services.</param>
    void Process(IBusinessEvent sourceBusinessEvent, IServiceFactory serviceFactory);

    /// <summary>
    ///     Returns the value of the setting with the given key.
    /// </summary>
    T GetPropertyConfigurationValue<T>(string key, T defaultValue = default);

    /// <summary>
    ///     Gets the value of the setting with the given key. When no value can be found, false gets returned.
    /// </summary>
    bool TryGetPropertyConfigurationValue<T>(string key, out T value);
}
