using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;

/// <summary>
///     Service for handling alarm rules.
/// </summary>
public interface IAlarmRuleService
{
    /// <summary>
    ///     Gets all defined alarm rules.
    /// </summary>
    /// <returns>The collection of <see cref="AlarmRule" /> instances</returns>
    IEnumerable<AlarmRule> GetActiveAlarmRules(Guid? partId, BusinessEventType type);

    /// <summary>
    ///     Gets all defined alarm rule infos.
    /// </summary>
    /// <returns>The collection of <see cref="AlarmRuleInfo" /> instances</returns>
    IEnumerable<AlarmRuleInfo> GetAlarmRuleInfos();

    /// <summary>
    ///     Finds alarm rule infos by part.
    /// </summary>
    /// <param name="partUuid">The part uuid of the parts for which to seek.</param>
    /// <returns> The <see cref="AlarmRuleInfo" /> instances.</returns>
    IEnumerable<AlarmRuleInfo> FindAlarmRuleInfosByPart(Guid partUuid);

    /// <summary>
    ///     Gets the specified alarm rule info.
    /// </summary>
    /// <param name="alarmRuleUuid">The indicator to identify the object in the overall collection.</param>
    /// <returns>The <see cref="AlarmRuleInfo" /> instance.</returns>
    AlarmRuleInfo GetAlarmRuleInfo(Guid alarmRuleUuid);

    /// <summary>
    ///     Gets all defined alarm rules.
    /// </summary>
    /// <returns>The collection of <see cref="AlarmRule" /> instances</returns>
    [Obsolete]
    IEnumerable<AlarmRule> GetAlarmRules();

    /// <summary>
    ///     Gets the specified alarm rule.
    /// </summary>
    /// <param name="alarmRuleUuid">The indicator to identify the object in the overall collection.</param>
    /// <returns>The <see cref="AlarmRule" /> instance.</returns>
    [Obsolete]
    AlarmRule GetAlarmRule(Guid alarmRuleUuid);

    /// <summary>
    ///     Finds alarm rules by part.
    /// </summary>
    /// <param name="partUuid">The part uuid of the parts for which to seek.</param>
    /// <returns> The <see cref="AlarmRule" /> instances.</returns>
    [Obsolete]
    IEnumerable<AlarmRule> FindAlarmRulesByPart(Guid partUuid);

    /// <summary>
    ///     Creates the specified alarm rule.
    /// </summary>
    /// <param name="alarmRuleInfo">The <see cref="AlarmRuleInfo" /> instance to create.</param>
    void CreateAlarmRule(AlarmRuleInfo alarmRuleInfo);

    /// <summary>
    ///     Updates the specified alarm rule.
    /// </summary>
    /// <param name="alarmRuleInfo">The <see cref="AlarmRuleInfo" /> instance to update.</param>
    void UpdateAlarmRule(AlarmRuleInfo alarmRuleInfo);

    /// <summary>
    ///     Deletes the specified alarm rule.
    /// </summary>
    /// <param name="alarmRuleUuid">The alarm rule uuid of the alarm rule to delete.</param>
    void DeleteAlarmRule(Guid alarmRuleUuid);
}
