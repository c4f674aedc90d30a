/*
 * Turns an oscillation pattern into a localized notification for one characteristic of one alarm
 * rule. Create is the gate: a pattern smaller than the configured minimum yields null. Otherwise
 * CreateNotification builds the subject and description in the rule's language from the pattern's
 * earliest and latest measurement times. It then fills in the rule, part, characteristic and
 * measurement references.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.PiWeb.Shared.DomainImmutable.Core.InspectionPlan;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Oscillation
{
    class OscillationPatternNotificationBuilder : IPatternNotificationBuilder<OscillationPattern>
    {
        /// <summary>
        /// Set only in the constructor, where a null argument throws.
        /// </summary>
        private readonly OscillationAlarmRuleConfiguration _Configuration;
        private readonly InspectionPlanBase _Characteristic;
        private readonly IAlarmRule _AlarmRule;

        public OscillationPatternNotificationBuilder(OscillationAlarmRuleConfiguration configuration, InspectionPlanBase characteristic, IAlarmRule alarmRule)
        {
            _Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            _AlarmRule = alarmRule ?? throw new ArgumentNullException(nameof(alarmRule));
        }

        #region private class methods

        /// <summary>
        /// Expects a non-empty pattern, because Min and Max throw on an empty sequence of
        /// value-type timestamps.
        /// </summary>
        private Notification.Notification CreateNotification(OscillationPattern pattern)
        {
            // create notification
            var patternMeasurements = pattern.PatternMeasurements;
            var notificationProperties = _AlarmRule.CreateDefaultNotificationProperties();

            var characteristicTextInformation = _Characteristic.GetCharacteristicTextInformation();
            var subject = ResourceHelper.Format<OscillationPatternNotificationBuilder>(_AlarmRule.Language, "Subject", characteristicTextInformation.CharacteristicName);
            // Both timestamps are converted to the server's local time, so the same-day check
            // below compares local calendar dates. For example, measurements at 23:30 and 00:15
            // local time fall in the different-days branch.
            var firstCreationDate = patternMeasurements.Select(m => m.TimeOrCreationDate).Min().ToLocalTime();
            var lastCreationDate = patternMeasurements.Select(m => m.TimeOrCreationDate).Max().ToLocalTime();
            var descriptionBuilder = new StringBuilder();

            // if pattern is within different days
            if (firstCreationDate.Date != lastCreationDate.Date)
            {
                // Across days, only short dates ("d") are shown for the first and last
                // measurement, together with the count, the characteristic name and the part name.
                descriptionBuilder.AppendLine(ResourceHelper.Format<OscillationPatternNotificationBuilder>(_AlarmRule.Language, "NotableMeasuredValuesText_DifferentDays",
                    firstCreationDate.ToString("d", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                    lastCreationDate.ToString("d", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                    patternMeasurements.Count,
                    characteristicTextInformation.CharacteristicName,
                    characteristicTextInformation.PartName));
            }
            else // if pattern is within same day
            {
                // Within one day, short times ("t") mark the span and the date is written once.
                // For example, 08:10 and 09:40 on one day give both times plus that date.
                descriptionBuilder.AppendLine(ResourceHelper.Format<OscillationPatternNotificationBuilder>(_AlarmRule.Language, "NotableMeasuredValuesText_SameDay",
                    firstCreationDate.ToString("t", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                    lastCreationDate.ToString("t", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                    lastCreationDate.ToString("d", DateTimeFormatInfo.GetInstance(_AlarmRule.Language)),
                    patternMeasurements.Count,
                    characteristicTextInformation.CharacteristicName,
                    characteristicTextInformation.PartName));
            }

            // A blank line separates the pattern summary from the condition text.
            descriptionBuilder.AppendLine();
            descriptionBuilder.Append(ResourceHelper.Get<OscillationPatternNotificationBuilder>("ConditionText", _AlarmRule.Language));

            var description = descriptionBuilder.ToString();
            // A single timestamp feeds both Created and SyncTimestamp so the two always match.
            var now = DateTimeOffset.UtcNow;

            // Create the notification itself
            return new Notification.Notification(subject, description, notificationProperties)
            {
                AlarmRuleUuid = _AlarmRule.Uuid,
                Type = "Oscillation",
                Source = ResourceHelper.Get<OscillationAlarmRuleDefinition>("Name", _AlarmRule.Language),
                Priority = _Configuration.Priority,
                Created = now,
                SyncTimestamp = now,
                PartUuids = new[] { _AlarmRule.PartUuid },
                CharacteristicUuids = new[] { _Characteristic.Uuid },
                MeasurementUuids = patternMeasurements.Select(m => m.Uuid).ToArray()
            };
        }

        #endregion

        public Notification.Notification Create(OscillationPattern pattern, Guid characteristicUuid)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            // Only alarm for patterns that are big enough
            if (pattern.PatternMeasurements.Count >= _Configuration.MinNumberOfMeasurements)
            {
                return CreateNotification(pattern);
            }

            // The pattern is too small. Return null, no
            // notification is to be created.
            return null;
        }
    }
}
