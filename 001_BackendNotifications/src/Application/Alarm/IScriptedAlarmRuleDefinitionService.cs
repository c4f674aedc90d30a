using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;

/// <summary>
///     Service for <see cref="Core.Alarm.ScriptedAlarmRuleDefinition" />s
/// </summary>
public interface IScriptedAlarmRuleDefinitionService : IAlarmRuleDefinitionService
{
    /// <summary>
    ///     Saves the specified <paramref name="alarmRuleDefinitionUuid" />
    /// </summary>
    void CreateScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid, byte[] data);

    /// <summary>
    ///     Updates an existing <paramref name="alarmRuleDefinitionUuid" />
    /// </summary>
    void UpdateScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid, byte[] data);

    /// <summary>
    ///     Deletes the specified <paramref name="alarmRuleDefinitionUuid" />
    /// </summary>
    void DeleteScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid);
}
