/*
 * Reads and writes alarm rule rows for a user through the alarm rule table and converts them with
 * AlarmRuleExtensions. Lookups take a UUID or part together with a user name, and a missing rule
 * raises NotFoundException. Unlike the definition repository, it uses no transactions and does not
 * wrap exceptions. The list methods convert rows lazily, so conversion happens while the caller
 * enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Tables;
using AlarmRule = Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping.AlarmRule;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
	public class AlarmRuleRepository : IAlarmRuleRepository
	{
		private readonly AlarmRuleTable _AlarmRuleTable;

		public AlarmRuleRepository(IQdbDataContextConnection connection)
		{
			if (connection is null)
				throw new ArgumentNullException(nameof(connection));

			_AlarmRuleTable = connection.Model.Tables.AlarmRule;
		}

		private IEnumerable<AlarmRule> GetAlarmRules() => _AlarmRuleTable.Select();

		private IEnumerable<AlarmRule> FindAlarmRulesByUserName(string userName) => _AlarmRuleTable.Select(userName);

		private IEnumerable<AlarmRule> FindAlarmRulesByPartAndUserName(Guid partUuid, string userName)
		{
			return _AlarmRuleTable.SelectByPart(partUuid, userName);
		}

		private AlarmRule GetAlarmRule(Guid uuid, string userName) => _AlarmRuleTable.Select(uuid, userName);

		/// <summary>
		/// Not filtered by user: this returns every stored rule.
		/// </summary>
		public IEnumerable<AlarmRuleInfo> GetAlarmRuleInfos() => GetAlarmRules().Select(x => x.ToAlarmRuleInfo());

		public IEnumerable<AlarmRuleInfo> FindAlarmRuleInfosByUserName(string userName)
		{
			return FindAlarmRulesByUserName(userName).Select(x => x.ToAlarmRuleInfo());
		}

		public AlarmRuleInfo GetAlarmRuleInfo(Guid alarmRuleUuid, string userName)
		{
			var mappingAlarmRule = GetAlarmRule(alarmRuleUuid, userName);
			if (mappingAlarmRule is null)
				throw new NotFoundException($"The alarm rule with id '{alarmRuleUuid}' doesn't exist for user '{userName}'.");

			return mappingAlarmRule.ToAlarmRuleInfo();
		}

		public IEnumerable<AlarmRuleInfo> FindAlarmRuleInfosByPart(Guid partUuid, string userName)
		{
			return FindAlarmRulesByPartAndUserName(partUuid, userName).Select(x => x.ToAlarmRuleInfo());
		}

		public void CreateAlarmRule(AlarmRuleInfo alarmRuleInfo)
		{
			if (alarmRuleInfo is null)
				throw new ArgumentNullException(nameof(alarmRuleInfo));

			var mappingAlarmRule = alarmRuleInfo.ToMapping();

			_AlarmRuleTable.Insert(mappingAlarmRule);
		}

		public void UpdateAlarmRule(AlarmRuleInfo alarmRuleInfo)
		{
			if (alarmRuleInfo is null)
				throw new ArgumentNullException(nameof(alarmRuleInfo));

			// The lookup includes the owner, so a rule can only be updated under the owner it was
			// stored with. The owner column itself is never changed.
			var mappingAlarmRule = GetAlarmRule(alarmRuleInfo.Uuid, alarmRuleInfo.Owner);
			if (mappingAlarmRule is null)
				throw new NotFoundException($"The alarm rule with id '{alarmRuleInfo.Uuid}' doesn't exist for user '{alarmRuleInfo.Owner}'.");

			mappingAlarmRule.Name                    = alarmRuleInfo.Name;
			mappingAlarmRule.PartUuid                = alarmRuleInfo.PartUuid;
			mappingAlarmRule.AlarmRuleDefinitionUuid = alarmRuleInfo.AlarmRuleDefinitionUuid;
			mappingAlarmRule.Status                  = alarmRuleInfo.Status.ToMapping();
			// A missing language is stored as an empty string.
			mappingAlarmRule.Language                = alarmRuleInfo.Language?.Name ?? "";
			mappingAlarmRule.PropertyConfiguration   = AlarmRuleExtensions.SerializePropertyConfiguration(alarmRuleInfo.PropertyConfiguration);

			_AlarmRuleTable.Update(mappingAlarmRule);
		}

		public void DeleteAlarmRule(Guid alarmRuleUuid, string userName)
		{
			// The existence check is scoped to the user, but the delete below uses the UUID alone.
			// A rule owned by another user is therefore reported as not found and left in place.
			if (GetAlarmRule(alarmRuleUuid, userName) is null)
				throw new NotFoundException($"The alarm rule with id '{alarmRuleUuid}' doesn't exist for user '{userName}'.");

			_AlarmRuleTable.Delete(alarmRuleUuid);
		}
	}
}
