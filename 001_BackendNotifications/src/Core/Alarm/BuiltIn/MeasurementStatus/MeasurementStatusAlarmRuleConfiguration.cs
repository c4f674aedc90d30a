/*
 * Turns the property values stored on an alarm rule into a typed configuration for the
 * measurement-status alarm. Create reads each property by its key, falling back to a default when
 * the rule lacks one. It parses the policy, threshold type and priority from their stored names.
 * Based on the parsed threshold type, it reads exactly one of the two threshold properties.
 * Priority and the three filters go to the base class; the policy, threshold type and threshold
 * stay here.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.MeasurementStatus
{
	public class MeasurementStatusAlarmRuleConfiguration : AlarmRuleConfiguration
	{
		/// <summary>
		/// The base constructor takes priority first, so the argument order differs from this
		/// constructor's parameter order.
		/// </summary>
		private MeasurementStatusAlarmRuleConfiguration( string characteristicNameFilter, AttributeFilterConditions characteristicFilterConditions, AttributeFilterConditions measurementFilterConditions, AlarmService.NotableValuePolicy notableValuePolicy, AlarmService.ThresholdType thresholdType, int threshold, AlarmService.Priority priority )
			: base( priority, characteristicNameFilter, characteristicFilterConditions, measurementFilterConditions )
		{
			NotableValuePolicy = notableValuePolicy;
			ThresholdType = thresholdType;
			Threshold = threshold;
		}

		public AlarmService.NotableValuePolicy NotableValuePolicy { get; }
		public AlarmService.ThresholdType ThresholdType { get; }
		public int Threshold { get; }

		public static MeasurementStatusAlarmRuleConfiguration Create( IAlarmRule alarmRule )
		{
			// An unset policy falls back to the name of AgainstRedRange, the stricter of the two
			// policies MeasurementStatus accepts.
			var notableValuePolicyName = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Measurement.NotableValuePolicy", nameof(AlarmService.NotableValuePolicy.AgainstRedRange) );
			// The fallback is the name of the enum's default value, whichever member that is.
			var thresholdTypeName = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Measurement.ThresholdType", default(AlarmService.ThresholdType).ToString() );
			var priorityName = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.NotificationPriority", nameof(AlarmService.Priority.Normal) );
			// An empty name filter and the empty filter-condition sets are the fallbacks when the
			// rule defines none.
			var characteristicNameFilter = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Filter.CharacteristicName", string.Empty );
			var measurementFilterConditions = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Filter.Measurement", AttributeFilterConditions.Empty );
			var characteristicFilterConditions = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Filter.Characteristic", AttributeFilterConditions.Empty );

			// The enums are stored as names, so they are parsed only after every raw value has
			// been read.
			var notableValuePolicy = EnumParser<AlarmService.NotableValuePolicy>.Parse( notableValuePolicyName );
			var thresholdType = EnumParser<AlarmService.ThresholdType>.Parse( thresholdTypeName );
			var priority = EnumParser<AlarmService.Priority>.Parse( priorityName );
			// Only AbsoluteCount reads the absolute threshold; every other threshold type reads
			// the relative one, so a value stored under the unselected key is ignored.
			var threshold = thresholdType == AlarmService.ThresholdType.AbsoluteCount
				                ? alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Measurement.AbsoluteThreshold", CommonPropertyDefinitions.AbsoluteThresholdDefaultValue )
				                : alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Measurement.RelativeThreshold", CommonPropertyDefinitions.RelativeThresholdDefaultValue );

			// Arguments follow this class's constructor order, not the base class order.
			return new MeasurementStatusAlarmRuleConfiguration( characteristicNameFilter,
			                                                    characteristicFilterConditions,
			                                                    measurementFilterConditions,
			                                                    notableValuePolicy,
			                                                    thresholdType,
			                                                    threshold,
			                                                    priority );
		}
	}
}
