/*
 * Turns a detected measured-value-status pattern into a localized notification for one
 * characteristic of an alarm rule. Create rejects a null pattern and returns null for an empty
 * one. Otherwise CreateNotification builds the subject, body and metadata. The wording depends on
 * whether the policy is the red range, on whether the pattern holds one measurement or several,
 * and, for several, on whether they fall on the same local day. All dates and times are formatted
 * with the rule's language.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using static System.FormattableString;
using static System.String;

#endregion

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.MeasuredValueStatus
{
   class MeasuredValueStatusPatternNotificationBuilder : IPatternNotificationBuilder<MeasuredValueStatusPattern>
   {
      /// <summary>
      /// Set once in the constructor, where null is rejected for each of them.
      /// </summary>
      private readonly MeasuredValueStatusAlarmRuleConfiguration _AlarmRuleConfiguration;
      private readonly Domain.Data.InspectionPlan.InspectionPlanBase _Characteristic;
      private readonly IAlarmRule _AlarmRule;

      #region Construction

      public MeasuredValueStatusPatternNotificationBuilder(MeasuredValueStatusAlarmRuleConfiguration alarmRuleConfiguration, Domain.Data.InspectionPlan.InspectionPlanBase characteristic, IAlarmRule alarmRule)
      {
         _AlarmRuleConfiguration = alarmRuleConfiguration ?? throw new ArgumentNullException(nameof(alarmRuleConfiguration));
         _Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
         _AlarmRule = alarmRule ?? throw new ArgumentNullException(nameof(alarmRule));
      }
      #endregion

      #region Overrides

      /// <summary>
      /// The pattern must not be empty, because Min and Max throw InvalidOperationException on an
      /// empty sequence. Create checks for this before calling.
      /// </summary>
      private Notification.Notification CreateNotification(MeasuredValueStatusPattern pattern)
      {
         var patternMeasurements = pattern.PatternMeasurements;
         var notableValuePolicy = _AlarmRuleConfiguration.NotableValuePolicy;

         // Starts from the rule's default properties and adds the policy's string form, so the
         // notification records which range triggered it.
         var notificationProperties = _AlarmRule.CreateDefaultNotificationProperties();
         notificationProperties.Add(new NotificationProperty("PiWeb.Config.Measurement.NotableValuePolicy", $"{notableValuePolicy}"));

         var characteristicTextInformation = _Characteristic.GetCharacteristicTextInformation();
         // AgainstRedRange selects the red-range subject, and every other policy value selects the
         // yellow-range subject.
         var subject = ResourceHelper.Format<MeasuredValueStatusPatternNotificationBuilder>(_AlarmRule.Language,
                                                                                            notableValuePolicy == AlarmService.NotableValuePolicy.AgainstRedRange ? "Subject_RedRange" : "Subject_YellowRange",
                                                                                            characteristicTextInformation.CharacteristicName);

         // The earliest and latest measurement times are converted to the server's local time
         // zone, so the same-day test below depends on that zone.
         var minimumTime = patternMeasurements.Min(m => m.TimeOrCreationDate).ToLocalTime();

         var maximumTime = patternMeasurements.Max(m => m.TimeOrCreationDate).ToLocalTime();

         var textBuilder = new StringBuilder();
         // With a single measurement, the minimum and maximum are the same instant, and its date
         // and short time are shown.
         if(patternMeasurements.Count == 1)
         {
            textBuilder.AppendLine(ResourceHelper.Format<MeasuredValueStatusPatternNotificationBuilder>(_AlarmRule.Language,
                                                                                                        "NotableMeasuredValuesText_SingleMeasurement",
                                                                                                        minimumTime.ToString("d", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                                                                                                        minimumTime.ToString("t", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                                                                                                        characteristicTextInformation.CharacteristicName,
                                                                                                        characteristicTextInformation.PartName));
            textBuilder.AppendLine();

            // Append rather than AppendLine, so the text ends without a trailing line break.
            textBuilder.Append(ResourceHelper.Format<MeasuredValueStatusPatternNotificationBuilder>(_AlarmRule.Language,
                                                                                                    notableValuePolicy == AlarmService.NotableValuePolicy.AgainstRedRange
                                                                                                       ? "ConditionText_RedRange_SingleMeasurement"
                                                                                                       : "ConditionText_YellowRange_SingleMeasurement"));
         }
         else
         {
            // Compares local calendar dates. For example, measurements at 23:50 and 00:10 the next
            // day produce the different-days text with two dates, while 08:00 and 17:00 on one day
            // produce the same-day text with two times and a single date.
            if(minimumTime.Date != maximumTime.Date)
            {
               textBuilder.AppendLine(ResourceHelper.Format<MeasuredValueStatusPatternNotificationBuilder>(_AlarmRule.Language,
                                                                                                           "NotableMeasuredValuesText_DifferentDays",
                                                                                                           minimumTime.ToString("d", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                                                                                                           maximumTime.ToString("d", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                                                                                                           patternMeasurements.Count,
                                                                                                           characteristicTextInformation.CharacteristicName,
                                                                                                           characteristicTextInformation.PartName));
            }
            else
            {
               // In this branch both times share one date, so the maximum's date stands for the
               // whole range.
               textBuilder.AppendLine(ResourceHelper.Format<MeasuredValueStatusPatternNotificationBuilder>(_AlarmRule.Language,
                                                                                                           "NotableMeasuredValuesText_SameDay",
                                                                                                           minimumTime.ToString("t", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                                                                                                           maximumTime.ToString("t", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                                                                                                           maximumTime.ToString("d", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                                                                                                           patternMeasurements.Count,
                                                                                                           characteristicTextInformation.CharacteristicName,
                                                                                                           characteristicTextInformation.PartName));
            }
            textBuilder.AppendLine();

            // The plural condition text is chosen by the same red-or-other test as the subject.
            textBuilder.Append(ResourceHelper.Format<MeasuredValueStatusPatternNotificationBuilder>(_AlarmRule.Language,
                                                                                                    notableValuePolicy == AlarmService.NotableValuePolicy.AgainstRedRange
                                                                                                       ? "ConditionText_RedRange"
                                                                                                       : "ConditionText_YellowRange"));
         }

         var text = textBuilder.ToString();

         // One timestamp is used for both Created and SyncTimestamp so that they match exactly.
         var notificationTime = DateTimeOffset.UtcNow;

         // Source is the localized name resource of the rule definition. The part comes from the
         // rule rather than from the measurements. MeasurementUuids follows the pattern's
         // measurement order.
         return new Notification.Notification(subject, text, notificationProperties)
         {
            AlarmRuleUuid = _AlarmRule.Uuid,
            Type = "MeasuredValueStatus",
            Source = ResourceHelper.Get<MeasuredValueStatusAlarmRuleDefinition>("Name", _AlarmRule.Language),
            Priority = _AlarmRuleConfiguration.Priority,
            Created = notificationTime,
            SyncTimestamp = notificationTime,
            PartUuids = new[] { _AlarmRule.PartUuid },
            CharacteristicUuids = new[] { _Characteristic.Uuid },
            MeasurementUuids = patternMeasurements.Select(m => m.Uuid).ToArray()
         };
      }

      /// <summary>
      /// Throws on a null pattern and returns null for an empty one, so no notification is produced
      /// when the scan found no measurements. Any non-empty pattern is handed to
      /// CreateNotification.
      /// </summary>
      public Notification.Notification Create(MeasuredValueStatusPattern pattern, Guid characteristicUuid)
      {
         if(pattern == null)
         {
            throw new ArgumentNullException(nameof(pattern));
         }

         return pattern.PatternMeasurements.Count == 0 ? null : CreateNotification(pattern);
      }
      #endregion
   }
}
