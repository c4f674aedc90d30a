/*
 * Translates alarm rule status between the core enum and the ORM enum in both directions, using
 * one bidirectional lookup table.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using MappingAlarmRuleStatus = Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping.AlarmRuleStatus;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
	internal static class AlarmRuleStatusExtensions
	{
		/// <summary>
		/// Only Active and Inactive are mapped. Adding a status to either enum means adding a pair
		/// here, or the lookup will find no match.
		/// </summary>
		private static readonly IBidiDictionary<AlarmRuleStatus, MappingAlarmRuleStatus> Map = new BidiDictionary<AlarmRuleStatus, MappingAlarmRuleStatus>(
			new Dictionary<AlarmRuleStatus, MappingAlarmRuleStatus>
			{
				{ AlarmRuleStatus.Active, MappingAlarmRuleStatus.Active },
				{ AlarmRuleStatus.Inactive, MappingAlarmRuleStatus.Inactive },
			});

		public static MappingAlarmRuleStatus ToMapping(this AlarmRuleStatus state) => Map[state];

		public static AlarmRuleStatus ToCore(this MappingAlarmRuleStatus state) => Map[state];
	}
}
