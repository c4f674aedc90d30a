using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;

/// <summary>
///     Defines the interface for an alarm rule repository.
/// </summary>
public interface IAlarmRuleRepository
{
    /// <summary>
    ///     Retrieves all alarm rules.
    /// </summary>
    /// <returns>The collection of alarm rule infos</returns>
    IEnumerable<AlarmRuleInfo> GetAlarmRuleInfos();

    /// <summary>
    ///     Finds the specified alarm rule infos
    /// </summary>
    /// <param name="userName">The identifier for the key based condition to identify the objects in the overall collection.</param>
    /// <returns>The collection of alarm rule infos</returns>
    IEnumerable<AlarmRuleInfo> FindAlarmRuleInfosByUserName(string userName);

    /// <summary>
    ///     Retrieves the specified alarm rule.
    /// </summary>
    /// <param name="alarmRuleUuid">The identifier to identify the object in the overall collection.</param>
    /// <param name="userName">The identifier for the key based condition to identify the object in the overall collection.</param>
    /// <returns>The alarm rule info</returns>
    AlarmRuleInfo GetAlarmRuleInfo(Guid alarmRuleUuid, string userName);

    /// <summary>
    ///     Finds the specified alarm rules infos
    /// </summary>
    /// <param name="partUuid">The part uuid of the parts for which to seek.</param>
    /// <param name="userName">The identifier for the key based condition to identify the objects in the overall collection.</param>
    /// <returns>The collection of alarm rule infos</returns>
    IEnumerable<AlarmRuleInfo> FindAlarmRuleInfosByPart(Guid partUuid, string userName);

    /// <summary>
    ///     Adds the alarm rule.
    /// </summary>
    /// <param name="alarmRuleInfo">The alarm rule info to add.</param>
    void CreateAlarmRule(AlarmRuleInfo alarmRuleInfo);

    /// <summary>
    ///     Updates the specified alarm rule.
    /// </summary>
    /// <param name="alarmRuleInfo">The alarm rule info for update.</param>
    void UpdateAlarmRule(AlarmRuleInfo alarmRuleInfo);

    /// <summary>
    ///     Deletes the specified alarm rule.
    /// </summary>
    /// <param name="alarmRuleUuid">The indicator to identify the object in the overall collection.</param>
    /// <param name="userName">The identifier for the key based condition to identify the object in the overall collection.</param>
    void DeleteAlarmRule(Guid alarmRuleUuid, string userName);
}
