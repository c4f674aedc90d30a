/*
 * Turns a measured-value-status alarm rule's stored settings into a typed, read-only
 * configuration. Create reads five settings from the rule, falling back to defaults where a value
 * is not set, parses the two enum settings, and passes everything to the private constructor.
 * Filters and priority are held by the base class, and the notable value policy is held here.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.MeasuredValueStatus
{
	public class MeasuredValueStatusAlarmRuleConfiguration : AlarmRuleConfiguration
	{
		/// <summary>
		/// The constructor is private, so instances come only from Create. The base constructor
		/// takes the characteristic filter before the measurement filter, which is the reverse of
		/// this constructor's order, so keep the two arguments in the right slots when editing.
		/// </summary>
		private MeasuredValueStatusAlarmRuleConfiguration(AlarmService.NotableValuePolicy notableValuePolicy,
		                                                  AlarmService.Priority priority,
		                                                  AttributeFilterConditions measurementFilterConditions,
		                                                  AttributeFilterConditions characteristicFilterConditions,
		                                                  string characteristicNameFilter)
			: base(priority, characteristicNameFilter, characteristicFilterConditions, measurementFilterConditions)
		{
			NotableValuePolicy = notableValuePolicy;
		}

		public AlarmService.NotableValuePolicy NotableValuePolicy { get; }

		public static MeasuredValueStatusAlarmRuleConfiguration Create(IAlarmRule alarmRule)
		{
			// The defaults are AgainstRedRange for the policy, Normal for the priority, an empty
			// name filter and AttributeFilterConditions.Empty for both condition sets.
			var notableValuePolicyConfigString = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Measurement.NotableValuePolicy", AlarmService.NotableValuePolicy.AgainstRedRange.ToString());
			var priorityConfigString = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.NotificationPriority", AlarmService.Priority.Normal.ToString());
			var characteristicNameFilter = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Filter.CharacteristicName", string.Empty);
			var measurementFilterConditions = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Filter.Measurement", AttributeFilterConditions.Empty);
			var characteristicFilterConditions = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Filter.Characteristic", AttributeFilterConditions.Empty);

			// The policy and priority arrive as strings, so both are parsed back into their enum
			// types before construction.
			var notableValuePolicy = EnumParser<AlarmService.NotableValuePolicy>.Parse(notableValuePolicyConfigString);
			var priority = EnumParser<AlarmService.Priority>.Parse(priorityConfigString);

			return new MeasuredValueStatusAlarmRuleConfiguration(notableValuePolicy, priority, measurementFilterConditions, characteristicFilterConditions, characteristicNameFilter);
		}
	}
}
