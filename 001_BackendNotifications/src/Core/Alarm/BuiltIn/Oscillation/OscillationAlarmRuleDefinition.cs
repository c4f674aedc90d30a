/*
 * Defines a built-in alarm rule that reacts to measurement events and searches a part's
 * measurements for oscillation patterns. The constructor fixes the settings a user can configure:
 * priority, characteristic and measurement filters, and a minimum number of measurements. Process
 * resolves the part from the event, reads the rule configuration, and picks either the filtered
 * characteristics or all of the part's characteristics. It then builds one adjacent-measurement
 * service and one notification service that every characteristic shares. ProcessCharacteristic
 * builds a scanner, builder and processor for one characteristic, feeds it each measurement of the
 * event, and applies the resulting change set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.AdjacentMeasurementsService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.MeasurementNotificationService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Oscillation
{
    [Browsable(true)]
    [Guid("825BA4F5-7816-4642-910E-9ECE953273DB")]
    public class OscillationAlarmRuleDefinition : BuiltInAlarmRuleDefinitionBase
    {
        #region Constructors

        public OscillationAlarmRuleDefinition()
        {
            // The settings schema is built once per instance; ToImmutableDictionary keys
            // categories and properties by Id, so two entries with the same Id would throw
            // ArgumentException here.
            AvailableAlarmRuleSettings = new PropertyDefinitionCollectionBuilder
            {
                Categories = new Category[]
                {
                    CommonCategoryDefinitions.FilterCategoryDefinition,
                    CommonCategoryDefinitions.SpecificCategoryDefinition
                }.ToImmutableDictionary(c => c.Id),
                Properties = new PropertyDefinition[]
                {
                    CommonPropertyDefinitions.PriorityPropertyDefinition,
                    CommonPropertyDefinitions.CharacteristicNameFilterPropertyDefinition,
                    CommonPropertyDefinitions.CharacteristicFilterPropertyDefinition,
                    CommonPropertyDefinitions.MeasurementFilterPropertyDefinition,
                    CommonPropertyDefinitions.CreateMinNumberOfMeasurementsPropertyDefinition(OscillationAlarmRuleDefinitionFacts.MinimalOscillationLengthPropertyDefault, OscillationAlarmRuleDefinitionFacts.MinimalOscillationLengthPropertyMinimum)
                }.ToImmutableDictionary(e => e.Id)
            }.ToImmutable();
        }

        #endregion

        #region Properties

        protected override string IconPath => "Images.alarm_Oscillation.png";

        [Browsable(false)]
        public override ImmutableDictionary<string, string> Properties => ImmutableDictionary.Create<string, string>();

        [Browsable(false)]
        public override PropertyDefinitionCollection AvailableAlarmRuleSettings { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Only measurement created, updated and deleted events qualify; every other event type is
        /// skipped, and a null event throws instead of returning false.
        /// </summary>
        public override bool CanProcess(IBusinessEvent businessEvent)
        {
            if (businessEvent == null)
            {
                throw new ArgumentNullException(nameof(businessEvent));
            }

            return businessEvent.Type == BusinessEventType.MeasurementCreated
                   || businessEvent.Type == BusinessEventType.MeasurementUpdated
                   || businessEvent.Type == BusinessEventType.MeasurementDeleted;
        }

        /// <summary>
        /// Every service except notificationService is checked for null before any work starts, so
        /// a missing dependency fails before anything is logged or sent.
        /// </summary>
        public override void Process(IBusinessEvent businessEvent, IAlarmRule alarmRule, IConfigurationService configurationService, ISettingsService settingsService, IInspectionPlanService inspectionPlanService, IMeasurementService measurementService, INotificationService notificationService)
        {
            if (businessEvent == null)
            {
                throw new ArgumentNullException(nameof(businessEvent));
            }

            if (alarmRule == null)
            {
                throw new ArgumentNullException(nameof(alarmRule));
            }

            if (configurationService == null)
            {
                throw new ArgumentNullException(nameof(configurationService));
            }

            if (settingsService == null)
            {
                throw new ArgumentNullException(nameof(settingsService));
            }

            if (inspectionPlanService == null)
            {
                throw new ArgumentNullException(nameof(inspectionPlanService));
            }

            if (measurementService == null)
            {
                throw new ArgumentNullException(nameof(measurementService));
            }

            // determine part
            var partUuid = businessEvent.GetPartUuid();
            // Without a part UUID nothing can be scoped, so the event is logged as a warning and
            // dropped without producing notifications.
            if (!partUuid.HasValue)
            {
                Log.Warn($"Unable to determine part UUID in {nameof(OscillationAlarmRuleDefinition)} for business event {businessEvent.Type}.");
                return;
            }

            // determine characteristics to inspect
            var configuration = OscillationAlarmRuleConfiguration.Create(alarmRule);
            List<InspectionPlanBase> characteristicsToInspect;
            List<Guid> characteristicsToInspectUuids;
            IMeasurementNotificationService measurementNotificationService;
            // Only the filtered branch hands the characteristic UUID list to the caching
            // notification service; the unfiltered branch builds it without that list.
            if (AreCharacteristicsFiltered(configuration))
            {
                characteristicsToInspect = GetFilteredCharacteristics(inspectionPlanService, partUuid.Value, configuration).ToList();
                characteristicsToInspectUuids = characteristicsToInspect.Select(characteristic => characteristic.Uuid).ToList();
                measurementNotificationService = new CachingMeasurementNotificationService(notificationService, characteristicsToInspectUuids);
            }
            else
            {
                // go to all characteristics and try to update all oscillation alarms
                characteristicsToInspect = GetAllCharacteristics(inspectionPlanService, partUuid.Value).ToList();
                characteristicsToInspectUuids = characteristicsToInspect.Select(characteristic => characteristic.Uuid).ToList();
                measurementNotificationService = new CachingMeasurementNotificationService(notificationService);
            }

            // One instance serves the whole loop below, scoped to the part, the configured
            // measurement filters and the inspected characteristic UUIDs, so every characteristic
            // reads through the same object.
            var adjacentMeasurementService = new CachingAdjacentMeasurementsService(measurementService, partUuid.Value, configuration.MeasurementFilterConditions, characteristicsToInspectUuids);

            // An empty characteristic list means no processing and no change set for this event.
            foreach (var characteristic in characteristicsToInspect)
            {
                // Evaluate each characteristic
                ProcessCharacteristic(characteristic, businessEvent.GetMeasurementUuids(), alarmRule, configuration, adjacentMeasurementService, measurementNotificationService, notificationService);
            }
        }

        /// <summary>
        /// Builder, scanner and processor are created fresh for each characteristic, so pattern
        /// state never carries over from one characteristic to the next; only the measurement and
        /// notification services passed in are shared.
        /// </summary>
        private static void ProcessCharacteristic(Domain.Data.InspectionPlan.InspectionPlanBase characteristic, System.Collections.Generic.IEnumerable<Guid> measurementUuids, IAlarmRule alarmRule, OscillationAlarmRuleConfiguration configuration, IAdjacentMeasurementsService adjacentMeasurementService, IMeasurementNotificationService measurementNotificationService, INotificationService notificationService)
        {
            // Service that creates notifications
            var notificationBuilder = new OscillationPatternNotificationBuilder(configuration, characteristic, alarmRule);

            // Service that collects all OscillationPattern
            var patternScanner = new BidirectionalPatternScanner<OscillationPattern>(
                new OscillationScanStrategyFactory(characteristic.Uuid),
                adjacentMeasurementService);

            // Service that compares the new alarms with old ones
            var notificationProcessor = new PatternNotificationProcessor<OscillationPattern>(
                measurementNotificationService,
                characteristic.Uuid,
                patternScanner,
                notificationBuilder);

            // Every measurement UUID of the event goes through the same processor, which gathers
            // results until the change set is read.
            foreach (var measurementUuid in measurementUuids)
            {
                notificationProcessor.ProcessMeasurement(measurementUuid);
            }

            // The change set is read only after all measurements are processed. Replacements are
            // applied before the set reaches the notification service, so ApplyChangeSet receives
            // the adjusted set.
            var changeSet = notificationProcessor.GetChangeSet();
            changeSet.ApplyReplacements(ReplacementConditions.HasTwoCommonMeasurementReferences);
            notificationService.ApplyChangeSet(changeSet);
        }

        #endregion

    }
}
