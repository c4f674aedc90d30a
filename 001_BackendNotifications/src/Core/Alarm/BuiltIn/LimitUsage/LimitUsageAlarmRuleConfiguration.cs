/*
 * Reads the stored property values of a LimitUsage alarm rule and turns them into an immutable
 * configuration with a tolerance limit, a maximum limit usage, a priority and the characteristic
 * and measurement filters. Instances come only from Create, because the constructor is private.
 * The priority, the name filter and both attribute filters are handed to the base
 * AlarmRuleConfiguration, and only the limit and the maximum usage are kept here.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.LimitUsage
{
	/// <summary>
	/// The LimitUsage alarm rule scans follows up on limits usage.
	/// </summary>
	public class LimitUsageAlarmRuleConfiguration : AlarmRuleConfiguration
	{
		/// <summary>
		/// The parameter order differs from the base constructor, so the filters are reordered in
		/// the base call. Measurement conditions come before characteristic conditions here, and
		/// after them in the base.
		/// </summary>
		private LimitUsageAlarmRuleConfiguration(
			global::Common.WellKnownToleranceLimits toleranceLimit,
			int maxLimitUsage,
			AlarmService.Priority priority,
			AttributeFilterConditions measurementFilterConditions,
			AttributeFilterConditions characteristicFilterConditions,
			string characteristicNameFilter
		) : base(priority, characteristicNameFilter, characteristicFilterConditions, measurementFilterConditions)
		{
			Limit = toleranceLimit;
			MaxLimitUsage = maxLimitUsage;
		}

		public global::Common.WellKnownToleranceLimits Limit { get; }

		public int MaxLimitUsage { get; }

		public static LimitUsageAlarmRuleConfiguration Create(IAlarmRule alarmRule)
		{
			var defaultLimit = default(global::Common.WellKnownToleranceLimits);
			var defaultAlarmPriority = AlarmService.Priority.Normal;

			// Each lookup falls back to a default when the rule has no value for the key. The
			// limit and priority defaults are passed as their enum names because those two values
			// come back as strings and are parsed below.
			var rawLimitValue = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Measurement.Limit", defaultLimit.ToString());
			var rawAlarmPriority = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.NotificationPriority", defaultAlarmPriority.ToString());
			// The maximum limit usage comes back already typed and is passed to the constructor
			// without parsing or range checks, like the name filter and both attribute filters.
			var rawMaxLimitUsage = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Measurement.MaxLimitUsage", CommonPropertyDefinitions.MaxLimitUsageDefaultValue);
			var rawCharacteristicNameFilter = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Filter.CharacteristicName", string.Empty);
			var measurementFilterConditions = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Filter.Measurement", AttributeFilterConditions.Empty);
			var characteristicFilterConditions = alarmRule.GetPropertyConfigurationValue("PiWeb.Config.Filter.Characteristic", AttributeFilterConditions.Empty);

			// Only the limit and the priority go through EnumParser, so an unparsable stored
			// string is handled by that parser and not by this method.
			var limit = EnumParser<global::Common.WellKnownToleranceLimits>.Parse(rawLimitValue);
			var priority = EnumParser<AlarmService.Priority>.Parse(rawAlarmPriority);

			return new LimitUsageAlarmRuleConfiguration(
				limit,
				rawMaxLimitUsage,
				priority,
				measurementFilterConditions,
				characteristicFilterConditions,
				rawCharacteristicNameFilter);
		}
	}
}
