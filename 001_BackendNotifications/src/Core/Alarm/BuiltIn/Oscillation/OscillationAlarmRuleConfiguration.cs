/*
 * Builds the settings of an oscillation alarm rule from the rule's stored property values, using a
 * default for each property that is not set. The constructor is private, so Create is the shown
 * way to get an instance. It reads the characteristic name filter, the two attribute filters, the
 * priority and the minimum run length, and passes them to the constructor; the first four go on to
 * the base configuration.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Oscillation
{
	public class OscillationAlarmRuleConfiguration : AlarmRuleConfiguration
	{
		private OscillationAlarmRuleConfiguration( AlarmService.Priority priority, string characteristicNameFilter, AttributeFilterConditions characteristicFilterConditions, AttributeFilterConditions measurementFilterConditions, int minNumberOfMeasurements ) : base( priority, characteristicNameFilter, characteristicFilterConditions, measurementFilterConditions )
		{
			MinNumberOfMeasurements = minNumberOfMeasurements;
		}

		public int MinNumberOfMeasurements { get; protected set; }

		public static OscillationAlarmRuleConfiguration Create( IAlarmRule alarmRule )
		{
			if( alarmRule is null ) throw new ArgumentNullException( nameof( alarmRule ) );
			
			var characteristicNameFilter = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Filter.CharacteristicName", string.Empty );
			var measurementFilterConditions = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Filter.Measurement", AttributeFilterConditions.Empty );
			var characteristicFilterConditions = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Filter.Characteristic", AttributeFilterConditions.Empty );
			var priority = EnumParser<AlarmService.Priority>.Parse( alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.NotificationPriority", AlarmService.Priority.Normal.ToString() ) );
			// The count is stored as text, so the default is turned into a string and the value is
			// read back through int.Parse, which throws if the configured value is not a whole
			// number.
			var minNumberOfMeasurements = int.Parse( alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Measurement.Count", OscillationAlarmRuleDefinitionFacts.MinimalOscillationLengthPropertyDefault.ToString() ) );
			return new OscillationAlarmRuleConfiguration( priority, characteristicNameFilter, characteristicFilterConditions, measurementFilterConditions, minNumberOfMeasurements );
		}
	}
}
