using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;

/// <summary>
///     Service for <see cref="IAlarmRuleDefinition" />
/// </summary>
public interface IAlarmRuleDefinitionService
{
    /// <summary>
    ///     Retrieves a value indicating whether the specified alarm rule definition exists
    /// </summary>
    bool HasAlarmRuleDefinition(Guid alarmRuleDefinitionUuid);

    /// <summary>
    ///     Retrieves all alarm rule definitions
    /// </summary>
    /// <returns>An array containing all alarm rule definitions</returns>
    IEnumerable<IAlarmRuleDefinition> GetAlarmRuleDefinitions();

    /// <summary>
    ///     Retrieves the specified alarm rule definition
    /// </summary>
    IAlarmRuleDefinition GetAlarmRuleDefinition(Guid alarmRuleDefinitionUuid);

    /// <summary>
    ///     Gets the current version of the store
    /// </summary>
    long GetCurrentVersion();
}
