/*
 * Turns a limit usage pattern into a localized Notification for one characteristic of an alarm
 * rule. Create rejects a null pattern and returns null for an empty one. CreateNotification then
 * builds the subject from the characteristic name, the localized limit type and the usage
 * threshold, and the body from the time span of the pattern's measurements. It fills the
 * notification's identifiers, priority and timestamps from the rule, its configuration and the
 * characteristic. All texts and date formats follow the rule's language.
 */
using System;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.LimitUsage
{
	public class LimitUsagePatternNotificationBuilder : IPatternNotificationBuilder<LimitUsagePattern>
	{
		#region members

		private readonly IAlarmRule _AlarmRule;
		private readonly LimitUsageAlarmRuleConfiguration _AlarmRuleConfiguration;
		private readonly Domain.Data.InspectionPlan.InspectionPlanBase _Characteristic;

		#endregion

		#region constructors

		/// <summary>
		/// All three arguments are required; a null one throws ArgumentNullException, checked in
		/// parameter order.
		/// </summary>
		public LimitUsagePatternNotificationBuilder(LimitUsageAlarmRuleConfiguration alarmRuleConfiguration, Domain.Data.InspectionPlan.InspectionPlanBase characteristic, IAlarmRule alarmRule)
		{
			if (alarmRuleConfiguration == null)
			{
				throw new ArgumentNullException("alarmRuleConfiguration");
			}
			_AlarmRuleConfiguration = alarmRuleConfiguration;
			if (characteristic == null)
			{
				throw new ArgumentNullException("characteristic");
			}
			_Characteristic = characteristic;
			if (alarmRule == null)
			{
				throw new ArgumentNullException("alarmRule");
			}
			_AlarmRule = alarmRule;
		}

		#endregion

		#region methods

		/// <summary>
		/// Requires at least one measurement, because Min and Max below throw on an empty sequence;
		/// Create checks this before calling.
		/// </summary>
		Notification.Notification CreateNotification(Common.PatternScanner.IMeasurementPattern pattern)
		{
			var pluginInstanceName = "LimitUsage";

			var measurements = pattern.PatternMeasurements;
			var maxLimitUsage = _AlarmRuleConfiguration.MaxLimitUsage;
			var limit = _AlarmRuleConfiguration.Limit;

			var properties = _AlarmRule.CreateDefaultNotificationProperties();
			// The limit is stored by its enum name, and the threshold as the configured value
			// itself.
			properties.Add(new NotificationProperty("PiWeb.Config.Measurement.Limit", limit.ToString()));
			properties.Add(new NotificationProperty("PiWeb.Config.Measurement.MaxLimitUsage", _AlarmRuleConfiguration.MaxLimitUsage));

			var characteristicTextInformation = _Characteristic.GetCharacteristicTextInformation();
			// The limit's enum name serves as the resource key, so the localized limit text
			// follows the rule's language.
			var limitType = ResourceHelper.Get(typeof(global::Common.WellKnownToleranceLimits), limit.ToString(), _AlarmRule.Language);
			var subject = ResourceHelper.Format<LimitUsagePatternNotificationBuilder>(
				_AlarmRule.Language,
				"Subject",
				characteristicTextInformation.CharacteristicName,
				limitType,
				maxLimitUsage);

			// TimeOrCreationDate of each measurement bounds the span. Both ends are converted to
			// local time, which decides the day comparison below.
			var earliestLocalTime = measurements.Min(m => m.TimeOrCreationDate).ToLocalTime();
			var latestLocalTime = measurements.Max(m => m.TimeOrCreationDate).ToLocalTime();
			var notableMeasuredValuesTextStringBuilder = new StringBuilder();
			// A single measurement names its own date and time. Several measurements name a range
			// and use the plural condition text.
			if (measurements.Count == 1)
			{
				notableMeasuredValuesTextStringBuilder.AppendLine(
					ResourceHelper.Format<LimitUsagePatternNotificationBuilder>(_AlarmRule.Language,
						"NotableMeasuredValuesText_SingleMeasurement",
						earliestLocalTime.ToString("d", System.Globalization.DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
						earliestLocalTime.ToString("T", System.Globalization.DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
						characteristicTextInformation.CharacteristicName,
						characteristicTextInformation.PartName));
				notableMeasuredValuesTextStringBuilder.AppendLine();
				notableMeasuredValuesTextStringBuilder.Append(
					ResourceHelper.Format<LimitUsagePatternNotificationBuilder>(_AlarmRule.Language,
						"Condition_SingleMeasurement",
						maxLimitUsage,
						limitType));
			}
			else
			{
				// Uses local dates: 23:50 and 00:10 on the next local day count as different days
				// and print two dates, while 08:00 and 09:30 on one day print two times and that
				// day's date.
				if (earliestLocalTime.Date != latestLocalTime.Date)
				{
					notableMeasuredValuesTextStringBuilder.AppendLine(
						ResourceHelper.Format<LimitUsagePatternNotificationBuilder>(_AlarmRule.Language,
							"NotableMeasuredValuesText_DifferentDays",
							earliestLocalTime.ToString("d", System.Globalization.DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
							latestLocalTime.ToString("d", System.Globalization.DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
							measurements.Count,
							characteristicTextInformation.CharacteristicName,
							characteristicTextInformation.PartName));
				}
				else
				{
					notableMeasuredValuesTextStringBuilder.AppendLine(
						ResourceHelper.Format<LimitUsagePatternNotificationBuilder>(_AlarmRule.Language,
							"NotableMeasuredValuesText_SameDay",
							earliestLocalTime.ToString("T", System.Globalization.DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
							latestLocalTime.ToString("T", System.Globalization.DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
							latestLocalTime.ToString("d", System.Globalization.DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
							measurements.Count,
							characteristicTextInformation.CharacteristicName,
							characteristicTextInformation.PartName));
				}
				notableMeasuredValuesTextStringBuilder.AppendLine();
				notableMeasuredValuesTextStringBuilder.Append(
					ResourceHelper.Format<LimitUsagePatternNotificationBuilder>(_AlarmRule.Language,
						"Condition",
						maxLimitUsage,
						limitType));
			}
			var body = notableMeasuredValuesTextStringBuilder.ToString();

			// One timestamp serves both Created and SyncTimestamp, so the two match exactly.
			var now = DateTimeOffset.UtcNow;
			var notification = new Notification.Notification(subject, body, properties);
			notification.AlarmRuleUuid = _AlarmRule.Uuid;
			notification.Type = pluginInstanceName;
			notification.Source = ResourceHelper.Get<LimitUsageAlarmRuleDefinition>("Name", _AlarmRule.Language);
			notification.Priority = _AlarmRuleConfiguration.Priority;
			notification.Created = now;
			notification.SyncTimestamp = now;
			// The part comes from the rule and the characteristic from this builder; the
			// measurement ids keep the pattern's order.
			notification.PartUuids = new[] { _AlarmRule.PartUuid };
			notification.CharacteristicUuids = new[] {_Characteristic.Uuid};
			notification.MeasurementUuids = measurements.Select(m => m.Uuid).ToArray();
			return notification;
		}

		#endregion

		#region IPatternNotificationBuilder<LimitUsagePattern> implementation

		/// <inheritdoc />
		public Notification.Notification Create(LimitUsagePattern pattern, Guid characteristicUuid)
		{
			if (pattern == null)
			{
				throw new ArgumentNullException("pattern");
			}
			// An empty pattern yields no notification rather than an exception.
			if (pattern.PatternMeasurements.Count == 0)
			{
				return null;
			}
			return CreateNotification(pattern);
		}

		#endregion
	}
}
