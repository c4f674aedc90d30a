/*
 * Defines the LimitUsage built-in alarm rule: the settings it offers, the business events it
 * accepts and how it reacts to them. Process checks its arguments, reads the part and measurement
 * UUIDs from the event and builds the rule configuration. It then picks the characteristics of the
 * part, either filtered or all, and creates one caching notification service and one caching
 * adjacent-measurements service shared by every characteristic of the event. Each characteristic
 * then gets its own bidirectional LimitUsage pattern scan over all the event's measurements, and
 * the resulting change set is applied to the notification service.
 */
using System;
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
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.LimitUsage
{
	[Browsable(true)]
	[Guid("881B7456-AABE-4D5B-9A12-15B14562AB97")]
	public class LimitUsageAlarmRuleDefinition : BuiltInAlarmRuleDefinitionBase
	{
		/// <summary>
		/// The six property definitions are keyed by their Id in an immutable dictionary, so two
		/// definitions sharing an Id would make ToImmutableDictionary throw here.
		/// </summary>
		public LimitUsageAlarmRuleDefinition()
		{
			var categories = new[] { CommonCategoryDefinitions.SpecificCategoryDefinition, CommonCategoryDefinitions.FilterCategoryDefinition };
			var properties = new[]
			{
				CommonPropertyDefinitions.CharacteristicNameFilterPropertyDefinition,
				CommonPropertyDefinitions.CharacteristicFilterPropertyDefinition,
				CommonPropertyDefinitions.MeasurementFilterPropertyDefinition,
				CommonPropertyDefinitions.PriorityPropertyDefinition,
				CommonPropertyDefinitions.MaxLimitUsagePropertyDefinition,
				CommonPropertyDefinitions.LimitPropertyDefinition
			};

			AvailableAlarmRuleSettings = new PropertyDefinitionCollectionBuilder()
			{
				Categories = categories.ToImmutableDictionary(c => c.Id),
				Properties = properties.ToImmutableDictionary(e => e.Id)
			}.ToImmutable();
		}

		protected override string IconPath => "Images.alarm_LimitUsage.png";

		/// <summary>
		/// The rule exposes no fixed properties of its own; everything configurable comes from
		/// AvailableAlarmRuleSettings.
		/// </summary>
		public override ImmutableDictionary<string, string> Properties => ImmutableDictionary<string, string>.Empty;

		public override PropertyDefinitionCollection AvailableAlarmRuleSettings { get; }

		/// <summary>
		/// Only measurement created, updated and deleted events are accepted; every other event
		/// type gives false.
		/// </summary>
		public override bool CanProcess(IBusinessEvent businessEvent)
		{
			if (businessEvent == null)
				throw new ArgumentNullException(nameof(businessEvent));

			return businessEvent.Type == BusinessEventType.MeasurementCreated ||
				   businessEvent.Type == BusinessEventType.MeasurementUpdated ||
				   businessEvent.Type == BusinessEventType.MeasurementDeleted;
		}

		public override void Process(IBusinessEvent businessEvent, IAlarmRule alarmRule, IConfigurationService configurationService, ISettingsService settingsService, IInspectionPlanService inspectionPlanService, IMeasurementService measurementService, INotificationService notificationService)
		{
			if (businessEvent == null)
				throw new ArgumentNullException(nameof(businessEvent));
			if (alarmRule == null)
				throw new ArgumentNullException(nameof(alarmRule));
			if (configurationService == null)
				throw new ArgumentNullException(nameof(configurationService));
			if (settingsService == null)
				throw new ArgumentNullException(nameof(settingsService));
			if (measurementService == null)
				throw new ArgumentNullException(nameof(measurementService));

			// Forwards to the private overload, which takes the services in a different order and
			// leaves out the configuration service.
			Process(alarmRule,
				businessEvent,
				measurementService,
				inspectionPlanService,
				notificationService,
				settingsService);
		}

		private void Process(
			IAlarmRule alarmRule,
			IBusinessEvent businessEvent,
			IMeasurementService measurementService,
			IInspectionPlanService inspectionPlanService,
			INotificationService notificationService,
			ISettingsService settingsService)
		{
			// Without a part UUID there are no characteristics to look up, so the event is logged
			// and skipped. The same happens when the event carries no measurement UUIDs, because
			// there would be nothing to scan.
			var partUuid = businessEvent.GetPartUuid();
			if (partUuid == null)
			{
				Log.Warn("Unable to determine part UUID in LimitUsageAlarmRuleConfiguration " +
						 $"for business event {businessEvent.Type}.");
				return;
			}

			var measurementUuids = businessEvent.GetMeasurementUuids();
			if (measurementUuids.Length == 0)
			{
				Log.Warn("Unable to determine measurement UUID in LimitUsageAlarmRuleConfiguration " +
						 $"for business event {businessEvent.Type}.");
				return;
			}
			var ruleConfiguration = LimitUsageAlarmRuleConfiguration.Create(alarmRule);

			System.Collections.Generic.IEnumerable<InspectionPlanBase> characteristics;
			System.Collections.Generic.ICollection<Guid> relevantCharacteristicUuids;
			IMeasurementNotificationService measurementNotificationService;
			// Both branches materialise the characteristics with ToList, so the inspection plan is
			// enumerated once and the same list feeds the UUID list, the adjacent-measurement
			// service and the loop below.
			if (AreCharacteristicsFiltered(ruleConfiguration))
			{
				characteristics = GetFilteredCharacteristics(inspectionPlanService, partUuid.Value, ruleConfiguration)
					.ToList();

				relevantCharacteristicUuids = characteristics.Select(characteristic => characteristic.Uuid).ToList();

				// In the filtered case the notification service is given the relevant
				// characteristic UUIDs. In the unfiltered case it is built without them.
				measurementNotificationService = new CachingMeasurementNotificationService(notificationService, relevantCharacteristicUuids);
			}
			else
			{
				characteristics = GetAllCharacteristics(inspectionPlanService, partUuid.Value)
					.ToList();

				relevantCharacteristicUuids = characteristics.Select(characteristic => characteristic.Uuid).ToList();

				measurementNotificationService = new CachingMeasurementNotificationService(notificationService);
			}

			// Adjacent measurements are restricted to this part, the rule's measurement filter and
			// the chosen characteristics, and the cache is reused across all characteristics of
			// this event.
			var adjacentMeasurementsService = new CachingAdjacentMeasurementsService(
				measurementService,
				partUuid.Value,
				ruleConfiguration.MeasurementFilterConditions,
				relevantCharacteristicUuids);

			// Tolerance limit settings are read once per event and passed to every
			// characteristic's scan.
			var toleranceLimitsConfiguration = settingsService.GetToleranceLimitsConfiguration();

			foreach (var characteristic in characteristics)
			{
				ProcessCharacteristic(
					characteristic,
					measurementUuids,
					alarmRule,
					ruleConfiguration,
					adjacentMeasurementsService,
					measurementNotificationService,
					notificationService,
					toleranceLimitsConfiguration);
			}
		}

		/// <summary>
		/// Runs one scan per characteristic. Scanner, notification builder and processor are
		/// created fresh each time, so pattern state never carries from one characteristic to the
		/// next, while the caching services passed in are shared.
		/// </summary>
		private static void ProcessCharacteristic(
			InspectionPlanBase characteristic,
			System.Collections.Generic.IEnumerable<Guid> measurementUuids,
			IAlarmRule alarmRule,
			LimitUsageAlarmRuleConfiguration alarmRuleConfiguration,
			IAdjacentMeasurementsService adjacentMeasurementService,
			IMeasurementNotificationService measurementNotificationService,
			INotificationService notificationService,
			ToleranceLimitsConfiguration toleranceLimitsConfiguration)
		{
			var patternScanner = new BidirectionalPatternScanner<LimitUsagePattern>(
				new LimitUsageScanStrategyFactory(
					characteristic,
					alarmRuleConfiguration.Limit,
					alarmRuleConfiguration.MaxLimitUsage,
					toleranceLimitsConfiguration),
				adjacentMeasurementService);

			var notificationBuilder = new LimitUsagePatternNotificationBuilder(
				alarmRuleConfiguration,
				characteristic,
				alarmRule);

			var patternNotificationProcessor = new PatternNotificationProcessor<LimitUsagePattern>(
				measurementNotificationService,
				characteristic.Uuid,
				patternScanner,
				notificationBuilder);

			// Every measurement of the event is processed before the change set is taken, so one
			// change set covers all of them for this characteristic.
			foreach (var measurementUuid in measurementUuids)
				patternNotificationProcessor.ProcessMeasurement(measurementUuid);

			var changeSet = patternNotificationProcessor.GetChangeSet();
			// Replacements are resolved with the HasOneCommonMeasurementReference condition before
			// the set is applied, so the notification service receives the already-reduced set.
			changeSet.ApplyReplacements(ReplacementConditions.HasOneCommonMeasurementReference);
			notificationService.ApplyChangeSet(changeSet);
		}
	}
}
