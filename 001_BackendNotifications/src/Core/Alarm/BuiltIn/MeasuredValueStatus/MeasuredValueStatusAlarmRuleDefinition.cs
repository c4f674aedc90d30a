/*
 * Implements a built-in alarm rule that handles measurement create, update and delete events and
 * raises notifications for measured values that fall into the range chosen by the notable value
 * policy. The constructor fixes the settings a rule instance can carry. Process finds the part
 * from the event, parses the rule's configuration and takes either the filtered characteristics or
 * all characteristics of that part. It creates one adjacent-measurements service and one
 * measurement-notification service per event and shares them across every characteristic. For each
 * characteristic, a pattern scanner feeds a notification processor, whose change set is merged by
 * replacement and then applied to the notification service.
 */
#region Using directives

using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.AdjacentMeasurementsService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.MeasurementNotificationService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
#endregion

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.MeasuredValueStatus
{
   /// <summary>
   /// An alarm rule to notify if certain measured value statuses occurr.
   /// E.g. Red measured values, yellow measured values.
   /// </summary>
   [Browsable(true)]
   [Guid("E4E03EE3-D591-4018-960D-F081F79142AE")]
   public class MeasuredValueStatusAlarmRuleDefinition : BuiltInAlarmRuleDefinitionBase
   {
      #region Construction

      /// <summary>
      /// Constructs a new instance of <see cref="MeasuredValueStatusAlarmRuleDefinition"/>.
      /// </summary>
      public MeasuredValueStatusAlarmRuleDefinition()
      {
         // Category definitions that the properties below are grouped under; the builder stores
         // them keyed by Id.
         var categories = new[]
                          {
                             CommonCategoryDefinitions.SpecificCategoryDefinition,
                             CommonCategoryDefinitions.FilterCategoryDefinition
                          };

         // These five settings make up the rule's configuration. Measurement filter, priority and
         // notable value policy come back later on the parsed configuration as
         // MeasurementFilterConditions, Priority and NotableValuePolicy.
         var properties = new[]
                          {
                             CommonPropertyDefinitions.CharacteristicNameFilterPropertyDefinition,
                             CommonPropertyDefinitions.CharacteristicFilterPropertyDefinition,
                             CommonPropertyDefinitions.MeasurementFilterPropertyDefinition,
                             CommonPropertyDefinitions.PriorityPropertyDefinition,
                             CommonPropertyDefinitions.NotableValuePolicyPropertyDefinition
                          };

         // Built once per definition instance and exposed through a getter-only property, so the
         // available settings cannot change over the instance's lifetime.
         AvailableAlarmRuleSettings = new PropertyDefinitionCollectionBuilder
                                      {
                                         Categories = categories.ToImmutableDictionary(c => c.Id),
                                         Properties = properties.ToImmutableDictionary(e => e.Id)
                                      }.ToImmutable();
      }
      #endregion

      #region Exposed Properties

      /// <inheritdoc />
      public override System.Collections.Immutable.ImmutableDictionary<string, string> Properties => System.Collections.Immutable.ImmutableDictionary.Create<string, string>();

      /// <inheritdoc />
      public override PropertyDefinitionCollection AvailableAlarmRuleSettings { get; }

      #endregion

      #region Overrides

      /// <inheritdoc />
      protected override string IconPath => "Images.alarm_MeasuredValueStatus.png";

      /// <inheritdoc />
      public override bool CanProcess(IBusinessEvent businessEvent)
      {
         // A null event is rejected here rather than being reported as unprocessable.
         if(businessEvent == null)
         {
            throw new ArgumentNullException(nameof(businessEvent));
         }

         // Only these three event types are accepted, and any other type returns false. Deletions
         // go through the same Process path as creations and updates.
         return businessEvent.Type == BusinessEventType.MeasurementCreated ||
                businessEvent.Type == BusinessEventType.MeasurementUpdated ||
                businessEvent.Type == BusinessEventType.MeasurementDeleted;
      }

      /// <inheritdoc />
      public override void Process(IBusinessEvent businessEvent,
                                   IAlarmRule alarmRule,
                                   IConfigurationService configurationService,
                                   ISettingsService settingsService,
                                   IInspectionPlanService inspectionPlanService,
                                   IMeasurementService measurementService,
                                   INotificationService notificationService)
      {
         if(businessEvent == null)
         {
            throw new ArgumentNullException(nameof(businessEvent));
         }

         if(alarmRule == null)
         {
            throw new ArgumentNullException(nameof(alarmRule));
         }

         if(measurementService == null)
         {
            throw new ArgumentNullException(nameof(measurementService));
         }

         // Delegates to the private overload, which takes the same services in a different
         // parameter order.
         Process(alarmRule, businessEvent, measurementService, inspectionPlanService, notificationService, settingsService, configurationService);
      }

      private void Process(IAlarmRule alarmRule,
                           IBusinessEvent businessEvent,
                           IMeasurementService measurementService,
                           IInspectionPlanService inspectionPlanService,
                           INotificationService notificationService,
                           ISettingsService settingsService,
                           IConfigurationService configurationService)
      {
         // The part UUID is nullable. Without it, no characteristics or measurements can be looked
         // up.
         var partUuid = businessEvent.GetPartUuid();
         if(partUuid == null)
         {
            // Logs a warning and returns without touching any notifications, so such an event is
            // skipped rather than failing.
            Log.Warn("Unable to determine part UUID in MeasuredValueStatusAlarmRuleConfiguration " +
                     $"for business event {businessEvent.Type}.");
            return;
         }

         // Parsed once per event and reused for every characteristic processed below.
         var alarmRuleConfiguration = MeasuredValueStatusAlarmRuleConfiguration.Create(alarmRule);

         IEnumerable<InspectionPlanBase> characteristics;
         ICollection<Guid> characteristicUuids;
         IMeasurementNotificationService cachingMeasurementNotificationService;

         // The two branches differ only in where the characteristics come from and in whether the
         // notification service receives the characteristic UUID list. ToList materializes the
         // inspection plan query, so the UUID projection and the loop below read the same list
         // instead of querying twice.
         if(AreCharacteristicsFiltered(alarmRuleConfiguration))
         {
            characteristics = GetFilteredCharacteristics(inspectionPlanService, partUuid.Value, alarmRuleConfiguration)
               .ToList();
            characteristicUuids = characteristics.Select(characteristic => characteristic.Uuid)
                                                 .ToList();
            // In the filtered case, the notification service is given the selected characteristic
            // UUIDs. The unfiltered branch constructs it without them.
            cachingMeasurementNotificationService =
               new CachingMeasurementNotificationService(notificationService, characteristicUuids);
         }
         else
         {
            characteristics = GetAllCharacteristics(inspectionPlanService, partUuid.Value)
               .ToList();
            characteristicUuids = characteristics.Select(characteristic => characteristic.Uuid)
                                                 .ToList();
            cachingMeasurementNotificationService =
               new CachingMeasurementNotificationService(notificationService);
         }

         // A single instance covers every characteristic of the part. It is scoped by the part,
         // the configured measurement filter conditions and the characteristic UUIDs collected
         // above.
         var cachingAdjacentMeasurementsService = new CachingAdjacentMeasurementsService(measurementService,
                                                                                         partUuid.Value,
                                                                                         alarmRuleConfiguration
                                                                                            .MeasurementFilterConditions,
                                                                                         characteristicUuids);
         // Tolerance limits and catalogs are read once before the loop, not once per
         // characteristic.
         var toleranceLimitsConfiguration = settingsService.GetToleranceLimitsConfiguration();
         var catalogs = configurationService.Catalogs;
         // Each characteristic is processed and committed on its own. For example, an event with
         // two measurements on a part with three characteristics runs three processors, each fed
         // both measurement UUIDs, and applies three change sets.
         foreach(var characteristic in characteristics)
         {
            ProcessCharacteristic(characteristic,
                                  businessEvent.GetMeasurementUuids(),
                                  alarmRule,
                                  alarmRuleConfiguration,
                                  cachingAdjacentMeasurementsService,
                                  cachingMeasurementNotificationService,
                                  notificationService,
                                  toleranceLimitsConfiguration,
                                  catalogs);
         }
      }

      /// <summary>
      /// Builds a fresh notification builder, scanner and processor for one characteristic, feeds
      /// every measurement UUID of the event through the processor, and then applies the resulting
      /// changes. Only the adjacent-measurements and measurement-notification services are shared
      /// with the other characteristics.
      /// </summary>
      private static void ProcessCharacteristic(InspectionPlanBase characteristic,
                                                IEnumerable<Guid> measurementUuids,
                                                IAlarmRule alarmRule,
                                                MeasuredValueStatusAlarmRuleConfiguration alarmRuleConfiguration,
                                                IAdjacentMeasurementsService adjacentMeasurementService,
                                                IMeasurementNotificationService measurementNotificationService,
                                                INotificationService notificationService,
                                                ToleranceLimitsConfiguration toleranceLimitsConfiguration,
                                                CatalogCollection catalogs)
      {
         // The builder turns patterns found for this characteristic into notifications, worded by
         // the rule's language and notable value policy.
         var notificationBuilder = new MeasuredValueStatusPatternNotificationBuilder(alarmRuleConfiguration,
                                                                                     characteristic,
                                                                                     alarmRule);

         // The strategy factory carries what decides a measured value's status: the
         // characteristic, the notable value policy, the tolerance limits and the catalogs. The
         // shared adjacent-measurements service supplies the neighbouring measurements that the
         // scanner examines.
         var patternScanner = new BidirectionalPatternScanner<MeasuredValueStatusPattern>
                              (new MeasuredValueStatusScanStrategyFactory(characteristic,
                                                                          alarmRuleConfiguration.NotableValuePolicy,
                                                                          toleranceLimitsConfiguration,
                                                                          catalogs),
                               adjacentMeasurementService);

         var patternNotificationProcessor = new PatternNotificationProcessor<MeasuredValueStatusPattern>
                                            (measurementNotificationService, characteristic.Uuid, patternScanner, notificationBuilder);

         // Measurements are processed in the order the event lists them, and every one goes
         // through the same processor, so its change set accumulates across all of them.
         foreach(var measurementUuid in measurementUuids)
         {
            patternNotificationProcessor.ProcessMeasurement(measurementUuid);
         }

         // Replacements are applied before the change set reaches the notification service, so the
         // merged form is what gets stored. The condition is that the notifications concerned
         // share one measurement reference.
         var changeSet = patternNotificationProcessor.GetChangeSet();
         changeSet.ApplyReplacements(ReplacementConditions.HasOneCommonMeasurementReference);
         notificationService.ApplyChangeSet(changeSet);
      }
      #endregion
   }
}
