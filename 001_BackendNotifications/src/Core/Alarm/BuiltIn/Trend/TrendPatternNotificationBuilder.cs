/*
 * Turns a TrendPattern found for one characteristic into a localized notification for the alarm
 * rule it belongs to. Create is the entry point: it rejects patterns shorter than the configured
 * minimum and otherwise delegates to CreateNotification. CreateNotification builds the subject and
 * message in the rule's language from the pattern's time span, size and tendency. It fills the
 * metadata from the configuration, characteristic and rule given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.PiWeb.Shared.DomainImmutable.Core.InspectionPlan;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Trend
{
	internal class TrendPatternNotificationBuilder : IPatternNotificationBuilder<TrendPattern>
	{
		private readonly TrendAlarmRuleConfiguration _Configuration;
		private readonly InspectionPlanBase _Characteristic;
		private readonly IAlarmRule _AlarmRule;

		public TrendPatternNotificationBuilder(
			TrendAlarmRuleConfiguration configuration,
			InspectionPlanBase characteristic,
			IAlarmRule alarmRule)
		{
			_Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			_Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
			_AlarmRule = alarmRule ?? throw new ArgumentNullException(nameof(alarmRule));
		}

		/// <summary>
		/// Min and Max throw on an empty measurement list, so the pattern must contain at least one
		/// measurement.
		/// </summary>
		private Notification.Notification CreateNotification(TrendPattern pattern)
		{
			IReadOnlyList<DataMeasurement> measurements = pattern.PatternMeasurements;
			ValueTendency trendTendency = pattern.TrendTendency;

			List<NotificationProperty> notificationProperties = _AlarmRule.CreateDefaultNotificationProperties();

			CharacteristicTextInformation characteristicTextInfo = _Characteristic.GetCharacteristicTextInformation();
			string subject = ResourceHelper.Format<TrendPatternNotificationBuilder>(_AlarmRule.Language, "Subject",
				characteristicTextInfo.CharacteristicName);

			// Both bounds are converted to local time before their dates are compared. For
			// example, measurements taken at 23:30 and 00:15 local time count as different days.
			DateTime earliestTimestamp = measurements.Min(m => m.TimeOrCreationDate).ToLocalTime();
			DateTime latestTimestamp = measurements.Max(m => m.TimeOrCreationDate).ToLocalTime();

			StringBuilder message = new StringBuilder();
			// Spans covering several days show only the two dates ("d"), while same-day spans show
			// the start and end times ("t") plus that single date.
			if (earliestTimestamp.Date != latestTimestamp.Date)
			{
				message.AppendLine(ResourceHelper.Format<TrendPatternNotificationBuilder>(_AlarmRule.Language,
					"NotableMeasuredValuesText_DifferentDays",
					earliestTimestamp.ToString("d", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
					latestTimestamp.ToString("d", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
					measurements.Count,
					characteristicTextInfo.CharacteristicName,
					characteristicTextInfo.PartName
				));
			}
			else
			{
				message.AppendLine(ResourceHelper.Format<TrendPatternNotificationBuilder>(_AlarmRule.Language,
					"NotableMeasuredValuesText_SameDay",
					earliestTimestamp.ToString("t", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
					latestTimestamp.ToString("t", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
					latestTimestamp.ToString("d", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
					measurements.Count,
					characteristicTextInfo.CharacteristicName,
					characteristicTextInfo.PartName
				));
			}

			message.AppendLine();
			// Any tendency other than Ascending gets the descending condition text.
			message.Append(ResourceHelper.Format<TrendPatternNotificationBuilder>(_AlarmRule.Language,
				trendTendency == ValueTendency.Ascending
					? "ConditionText_Ascending"
					: "ConditionText_Descending"));

			string notificationMessage = message.ToString();

			// Taking the time once gives Created and SyncTimestamp the same instant.
			DateTimeOffset now = DateTimeOffset.UtcNow;
			// The part comes from the alarm rule, the characteristic from this builder, and the
			// measurement UUIDs follow the pattern's order.
			return new Notification.Notification(subject, notificationMessage, notificationProperties)
			{
				AlarmRuleUuid = _AlarmRule.Uuid,
				Type = "Trend",
				Source = ResourceHelper.Get<TrendAlarmRuleDefinition>("Name", _AlarmRule.Language),
				Priority = _Configuration.Priority,

				Created = now,
				SyncTimestamp = now,

				PartUuids = new[] { _AlarmRule.PartUuid },
				CharacteristicUuids = new[] { _Characteristic.Uuid },
				MeasurementUuids = measurements.Select(m => m.Uuid).ToArray()
			};
		}

		/// <inheritdoc />
		public Notification.Notification Create(TrendPattern pattern, Guid characteristicUuid)
		{
			if (pattern == null)
			{
				throw new ArgumentNullException(nameof(pattern));
			}

			// A pattern shorter than the configured minimum produces no notification. With a
			// minimum of 7, a pattern of 6 measurements returns null and one of 7 builds a
			// notification.
			if (pattern.PatternMeasurements.Count < _Configuration.MinNumberOfMeasurements)
			{
				// The threshold is not reached.
				return null;
			}

			return CreateNotification(pattern);
		}
	}
}
