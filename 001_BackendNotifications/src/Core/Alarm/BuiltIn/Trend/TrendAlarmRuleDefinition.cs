/*
 * Implements an alarm rule that reacts to measurement create, update and delete events by scanning
 * each relevant characteristic of the event's part for trend patterns and turning them into
 * notifications. The public Process checks its arguments and hands off to a static overload. That
 * overload resolves the part, reads the rule configuration, and picks either the filtered
 * characteristics or all of them. It then builds one adjacent-measurements service and one
 * measurement-notification service, and every characteristic in the loop shares those two
 * instances. For each characteristic, a scanner, a notification builder and a processor run over
 * the event's measurement UUIDs, and the resulting change set is applied to the notification
 * service.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.AdjacentMeasurementsService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.MeasurementNotificationService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.PiWeb.Shared.DomainImmutable.Core.InspectionPlan;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Trend
{
	[Browsable(true)]
	[Guid("FBD89221-AE45-4743-A76A-976B69A8C6D9")]
	public class TrendAlarmRuleDefinition : BuiltInAlarmRuleDefinitionBase
	{
		protected override string IconPath => "Images.alarm_Trend.png";

		public override System.Collections.Immutable.ImmutableDictionary<string, string> Properties => System.Collections.Immutable.ImmutableDictionary<string, string>.Empty;

		/// <summary>
		/// Assigned once in the constructor and exposed so the settings of a rule of this kind can
		/// be offered and validated.
		/// </summary>
		public override PropertyDefinitionCollection AvailableAlarmRuleSettings { get; }

		public TrendAlarmRuleDefinition()
		{
			// Holds two categories and five properties, each keyed by its Id;
			// ToImmutableDictionary throws if two definitions share an Id. The
			// minimum-number-of-measurements setting uses trend-specific default and minimum
			// values, and TrendPatternNotificationBuilder.Create later compares pattern lengths
			// against it.
			AvailableAlarmRuleSettings =
				new PropertyDefinitionCollectionBuilder
				{
					Categories = new[]
					{
						CommonCategoryDefinitions.FilterCategoryDefinition,
						CommonCategoryDefinitions.SpecificCategoryDefinition
					}.ToImmutableDictionary(c => c.Id),
					Properties = new[]
					{
						CommonPropertyDefinitions.PriorityPropertyDefinition,
						CommonPropertyDefinitions.CharacteristicNameFilterPropertyDefinition,
						CommonPropertyDefinitions.CharacteristicFilterPropertyDefinition,
						CommonPropertyDefinitions.MeasurementFilterPropertyDefinition,
						CommonPropertyDefinitions.CreateMinNumberOfMeasurementsPropertyDefinition(
							defaultValue: TrendAlarmRuleDefinitionFacts.MinimalTrendLengthPropertyDefault, propertyMinimum: TrendAlarmRuleDefinitionFacts.MinimalTrendLengthPropertyMinimum)
					}.ToImmutableDictionary(e => e.Id)
				}.ToImmutable();
		}

		public override bool CanProcess(IBusinessEvent businessEvent)
		{
			if (businessEvent == null)
			{
				throw new ArgumentNullException(nameof(businessEvent));
			}

			// Only the three measurement event types are accepted; every other type yields false.
			return businessEvent.Type == BusinessEventType.MeasurementCreated
			       || businessEvent.Type == BusinessEventType.MeasurementUpdated
			       || businessEvent.Type == BusinessEventType.MeasurementDeleted;
		}

		public override void Process(
			IBusinessEvent businessEvent,
			IAlarmRule alarmRule,
			IConfigurationService configurationService,
			ISettingsService settingsService,
			IInspectionPlanService inspectionPlanService,
			IMeasurementService measurementService,
			INotificationService notificationService)
		{
			if (businessEvent == null) throw new ArgumentNullException(nameof(businessEvent));
			if (alarmRule == null) throw new ArgumentNullException(nameof(alarmRule));
			if (configurationService == null) throw new ArgumentNullException(nameof(configurationService));
			if (settingsService == null) throw new ArgumentNullException(nameof(settingsService));
			if (inspectionPlanService == null) throw new ArgumentNullException(nameof(inspectionPlanService));
			if (measurementService == null) throw new ArgumentNullException(nameof(measurementService));

			// The static overload does not receive the configuration and settings services, so
			// they are checked here but not used further.
			Process(alarmRule, businessEvent, measurementService, inspectionPlanService, notificationService);
		}

		private static void Process(
			IAlarmRule alarmRule,
			IBusinessEvent businessEvent,
			IMeasurementService measurementService,
			IInspectionPlanService inspectionPlanService,
			INotificationService notificationService)
		{
			// Without a part UUID there is nothing to scan, so the event is logged and dropped
			// without notifications.
			Guid? partUuid = businessEvent.GetPartUuid();
			if (partUuid == null)
			{
				Log.Warn($"Unable to determine part UUID in {nameof(TrendAlarmRuleDefinition)} for business event {businessEvent.Type}.");
				return;
			}

			// The configuration is read from the rule once per event and shared by every
			// characteristic below.
			TrendAlarmRuleConfiguration configuration = TrendAlarmRuleConfiguration.Create(alarmRule);

			// Precalculate relevant characteristic UUIDs
			IEnumerable<InspectionPlanBase> characteristics;
			ICollection<Guid> characteristicUuids;
			IMeasurementNotificationService cachingMeasurementNotificationService;
			// Both branches materialize the characteristics with ToList, so the inspection-plan
			// query runs once even though the list is enumerated twice. Only the filtered branch
			// limits the notification service to the selected characteristic UUIDs.
			if (AreCharacteristicsFiltered(configuration))
			{
				characteristics = GetFilteredCharacteristics(inspectionPlanService, partUuid.Value, configuration).ToList();
				characteristicUuids = characteristics.Select(characteristic => characteristic.Uuid).ToList();
				cachingMeasurementNotificationService = new CachingMeasurementNotificationService(notificationService, characteristicUuids);
			}
			else
			{
				characteristics = GetAllCharacteristics(inspectionPlanService, partUuid.Value).ToList();
				characteristicUuids = characteristics.Select(characteristic => characteristic.Uuid).ToList();
				cachingMeasurementNotificationService = new CachingMeasurementNotificationService(notificationService);
			}

			// The service is scoped to the part, the rule's measurement filter conditions and the
			// same characteristic UUIDs, and one instance serves all characteristics in the loop.
			CachingAdjacentMeasurementsService cachingMeasurementsService = new CachingAdjacentMeasurementsService(
				measurementService, partUuid.Value, configuration.MeasurementFilterConditions, characteristicUuids);

			foreach (InspectionPlanBase characteristic in characteristics)
			{
				// Every characteristic is checked against every measurement of the event, so an
				// event with 3 measurements on a part with 10 matching characteristics leads to 30
				// ProcessMeasurement calls.
				ProcessCharacteristic(characteristic, businessEvent.GetMeasurementUuids(), alarmRule, configuration,
					cachingMeasurementsService, cachingMeasurementNotificationService, notificationService);
			}
		}

		private static void ProcessCharacteristic(
			InspectionPlanBase characteristic,
			IEnumerable<Guid> measurementUuids,
			IAlarmRule alarmRule,
			TrendAlarmRuleConfiguration configuration,
			IAdjacentMeasurementsService adjacentMeasurementService,
			IMeasurementNotificationService measurementNotificationService,
			INotificationService notificationService)
		{
			TrendPatternNotificationBuilder patternNotificationBuilder =
				new TrendPatternNotificationBuilder(configuration, characteristic, alarmRule);

			// The strategy factory is bound to this characteristic's UUID, so the scanner
			// evaluates only this characteristic's values.
			BidirectionalPatternScanner<TrendPattern> patternScanner = new BidirectionalPatternScanner<TrendPattern>(
				new TrendScanStrategyFactory(characteristic.Uuid), adjacentMeasurementService);

			PatternNotificationProcessor<TrendPattern> processor = new PatternNotificationProcessor<TrendPattern>(
				measurementNotificationService, characteristic.Uuid, patternScanner, patternNotificationBuilder);

			// The processor accumulates its results across all measurements, and the change set is
			// read only after the loop.
			foreach (Guid measurementUuid in measurementUuids)
			{
				processor.ProcessMeasurement(measurementUuid);
			}

			NotificationChangeSet changeSet = processor.GetChangeSet();
			// Replacements must be applied before the hand-over, otherwise the notification
			// service would receive the change set without them.
			changeSet.ApplyReplacements(ReplacementConditions.HasTwoCommonMeasurementReferences);
			notificationService.ApplyChangeSet(changeSet);
		}
	}
}
