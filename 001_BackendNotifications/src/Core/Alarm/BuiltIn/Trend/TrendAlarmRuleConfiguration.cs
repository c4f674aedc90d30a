/*
 * Holds the settings a trend alarm rule works with: notification priority, characteristic name
 * filter, characteristic and measurement attribute filters, and the minimum number of
 * measurements. The constructor is private, so Create is the way to build one. Create reads each
 * setting from the alarm rule and falls back to an empty filter, Low priority, or the trend-length
 * default when a key is not configured.
 */
#region Using directives

using System;
using AlarmService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;

#endregion

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Trend
{
    public class TrendAlarmRuleConfiguration : AlarmRuleConfiguration
    {
        private TrendAlarmRuleConfiguration( Priority priority,
            string characteristicNameFilter,
            AttributeFilterConditions characteristicFilterConditions,
            AttributeFilterConditions measurementFilterConditions,
            int minNumberOfMeasurements ) : base( priority, characteristicNameFilter, characteristicFilterConditions, measurementFilterConditions )
        {
            MinNumberOfMeasurements = minNumberOfMeasurements;
        }

        /// <summary>
        /// Only this class and derived types can reassign it; Create sets it once from the rule.
        /// </summary>
        public int MinNumberOfMeasurements { get; protected set; }

        public static TrendAlarmRuleConfiguration Create( IAlarmRule alarmRule )
        {
            // A null rule is rejected before any setting is read.
            if( alarmRule == null )
            {
                throw new ArgumentNullException( nameof( alarmRule ) );
            }

            // A missing name filter becomes an empty string rather than null.
            String nameFilter = alarmRule.GetPropertyConfigurationValue<String>( "PiWeb.Config.Filter.CharacteristicName", String.Empty );
            var measurementFilterConditions = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Filter.Measurement", AttributeFilterConditions.Empty );
            var characteristicFilterConditions = alarmRule.GetPropertyConfigurationValue( "PiWeb.Config.Filter.Characteristic", AttributeFilterConditions.Empty );

            // Priority is stored as text and parsed back into the enum; the default is the string
            // form of Low.
            Priority priority = EnumParser<Priority>.Parse( alarmRule.GetPropertyConfigurationValue<String>( "PiWeb.Config.NotificationPriority", Priority.Low.ToString() ) );

            // The count is also stored as text. int.Parse throws FormatException for a stored
            // value such as "ten" instead of falling back to the default.
            var minNumberOfMeasurements = int.Parse( alarmRule.GetPropertyConfigurationValue<String>( "PiWeb.Config.Measurement.Count", TrendAlarmRuleDefinitionFacts.MinimalTrendLengthPropertyDefault.ToString() ) );

            return new TrendAlarmRuleConfiguration( priority, nameFilter, characteristicFilterConditions, measurementFilterConditions, minNumberOfMeasurements );
        }
    }
}
