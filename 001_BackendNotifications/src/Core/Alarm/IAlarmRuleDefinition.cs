using System;
using System.Collections.Immutable;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;

/// <summary>
///     Defines the interface for a <see cref="IAlarmRuleDefinition" />
///     A <see cref="IAlarmRuleDefinition" /> defines the basic behaviour of an <see cref="IAlarmRule" />.
/// </summary>
public interface IAlarmRuleDefinition
{
    /// <summary>
    ///     Gets the UUID.
    /// </summary>
    Guid Uuid { get; }

    /// <summary>
    ///     Gets the localized name for the alarm rule of the given culture.
    /// </summary>
    string GetName(CultureInfo culture);

    /// <summary>
    ///     Gets the localized description for the alarm rule of the given culture.
    /// </summary>
    string GetDescription(CultureInfo culture);

    /// <summary>
    ///     Gets the localized category for the alarm rule of the given culture.
    /// </summary>
    string GetCategory(CultureInfo culture);

    /// <summary>
    ///     Gets the icon for this alarm rule definition.
    /// </summary>
    ImmutableArray<byte> Icon { get; }

    /// <summary>
    ///     Gets the minimal backend feature level a system must have, to be able to execute this alarm rule.
    /// </summary>
    ushort RequiredFeatureLevel { get; }

    /// <summary>
    ///     Gets the type of the alarm rule.
    /// </summary>
    AlarmRuleDefinitionType Type { get; }

    /// <summary>
    ///     Get the key-value pairs of properties which are available for this alarm rule definition.
    /// </summary>
    ImmutableDictionary<string, string> Properties { get; }

    /// <summary>
    ///     Gets the hash of the <see cref="Binary" />
    /// </summary>
    ContentHash BinaryHash { get; }

    /// <summary>
    ///     Gets the actual binary of this alarm rule definition.
    /// </summary>
    byte[] Binary { get; }

    /// <summary>
    ///     Gets all alarm rule settings
    /// </summary>
    PropertyDefinitionCollection AvailableAlarmRuleSettings { get; }

    /// <summary>
    ///     Checks whether a business event can be processed.
    /// </summary>
    bool CanProcess(IBusinessEvent businessEvent);

    /// <summary>
    ///     Processes the specified business event.
    /// </summary>
    void Process(
        IBusinessEvent businessEvent,
        IAlarmRule alarmRule,
        IConfigurationService configurationService,
        ISettingsService settingsService,
        IInspectionPlanService inspectionPlanService,
        IMeasurementService measurementService,
        INotificationService notificationService);
}
