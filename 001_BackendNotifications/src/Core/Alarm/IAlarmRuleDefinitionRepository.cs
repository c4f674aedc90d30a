using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;

/// <summary>
///     Defines the interface for a <see cref="IAlarmRuleDefinition" /> repository.
/// </summary>
public interface IAlarmRuleDefinitionRepository
{
    /// <summary>
    ///     Retrieves whether the specified alarm rule definition exists
    /// </summary>
    bool HasAlarmRuleDefinition(Guid alarmRuleDefinitionUuid);

    /// <summary>
    ///     Retrieves the specified alarm rule definition binary.
    /// </summary>
    AlarmRuleDefinitionBinary GetAlarmRuleDefinitionBinary(Guid alarmRuleDefinitionUuid);

    /// <summary>
    ///     Retrieves all alarm rule definition binaries
    /// </summary>
    IEnumerable<AlarmRuleDefinitionBinary> GetAlarmRuleDefinitionBinaries();

    /// <summary>
    ///     Gets the current version of the repository
    /// </summary>
    long GetCurrentVersion();

    /// <summary>
    ///     Creates the specified alarm rule definition.
    /// </summary>
    void CreateAlarmRuleDefinitionBinary(AlarmRuleDefinitionBinary alarmRuleDefinitionBinary);

    /// <summary>
    ///     Updates an existing alarm rule definition.
    /// </summary>
    void UpdateAlarmRuleDefinitionBinary(AlarmRuleDefinitionBinary alarmRuleDefinitionBinary);

    /// <summary>
    ///     Deletes the specified alarm rule definition.
    /// </summary>
    void DeleteAlarmRuleDefinitionBinary(Guid alarmRuleDefinitionUuid);
}
