/*
 * Reads the priority, the characteristic name filter and the characteristic and measurement
 * attribute filters from an alarm rule's property configuration and holds them as read-only
 * values. Create is the public entry point. It supplies a default for each setting the rule does
 * not provide and parses the priority from its stored name.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common
{
	/// <summary>
	/// Container of basic alarm rule parametrization.
	/// </summary>
	public class AlarmRuleConfiguration
	{
		#region constructors

		/// <summary>
		/// Protected so that only Create or a derived type builds an instance; the values are
		/// stored as given, without null checks.
		/// </summary>
		protected AlarmRuleConfiguration(AlarmService.Priority priority, string characteristicNameFilter, AttributeFilterConditions characteristicFilterConditions, AttributeFilterConditions measurementFilterConditions)
		{
			Priority = priority;
			CharacteristicNameFilter = characteristicNameFilter;
			CharacteristicFilterConditions = characteristicFilterConditions;
			MeasurementFilterConditions = measurementFilterConditions;
		}

		#endregion

		#region methods

		public static AlarmRuleConfiguration Create(IAlarmRule alarmRule)
		{
			if (alarmRule == null)
			{
				throw new ArgumentNullException("alarmRule");
			}
			// The priority is stored as text. When it is absent, the default is the name of
			// Normal, so parsing at the return yields Normal.
			string priorityName = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.NotificationPriority", AlarmService.Priority.Normal.ToString());
			// An absent name filter becomes an empty string, and absent attribute filters become
			// AttributeFilterConditions.Empty.
			string characteristicNameFilter = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Filter.CharacteristicName", string.Empty);
			AttributeFilterConditions measurementFilterConditions = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Filter.Measurement", AttributeFilterConditions.Empty);
			AttributeFilterConditions characteristicFilterConditions = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Filter.Characteristic", AttributeFilterConditions.Empty);


			return new AlarmRuleConfiguration(EnumParser<AlarmService.Priority>.Parse(priorityName), characteristicNameFilter, characteristicFilterConditions, measurementFilterConditions);
		}

		#endregion

		#region properties

		public string CharacteristicNameFilter { get; }

		public AttributeFilterConditions CharacteristicFilterConditions { get; }

		public AttributeFilterConditions MeasurementFilterConditions { get; }

		/// <summary>Alarm notification priority</summary>
		public AlarmService.Priority Priority { get; }

		#endregion
	}
}
