/*
 * Raises measurement-status notifications for an alarm rule when measurements are created, updated
 * or deleted. For creations and updates, Process gathers a MeasurementStatusContext through
 * CreateContext and loads the event's measurements with values for the characteristics that pass
 * the filters. It then computes a MeasurementStatus for each measurement, keeps those that pass
 * ExceedsThreshold, and turns them into notifications through CreateNotification and one of three
 * message builders. Stored notifications that reference the event's measurements are read as
 * deletions. Both sets go to the notification service as one change set, and for deletions only
 * the removal half runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Paths;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.MeasurementStatus
{
	/// <summary>
	/// The Guid attribute fixes the value Type.GUID reports for this class, so it must stay
	/// unchanged for the definition to keep the same identity.
	/// </summary>
	[Browsable(true)]
	[Guid("429AD724-7ADE-48C0-A7F1-19D17B4E4E98")]
	public class MeasurementStatusAlarmRuleDefinition : BuiltInAlarmRuleDefinitionBase
	{
		/// <summary>
		/// Builds the catalog of settings a user can edit for this rule. It holds two categories
		/// and eight properties, each keyed by its Id. ToImmutableDictionary throws if two entries
		/// share an Id, so any added definition needs a distinct Id.
		/// </summary>
		public MeasurementStatusAlarmRuleDefinition()
		{
			Category[] categories =
			{
				CommonCategoryDefinitions.SpecificCategoryDefinition,
				CommonCategoryDefinitions.FilterCategoryDefinition
			};

			// Both the absolute and the relative threshold property are offered whatever the
			// threshold type is. The threshold type decides which one the notification later
			// records.
			PropertyDefinition[] properties =
			{
				CommonPropertyDefinitions.CharacteristicNameFilterPropertyDefinition,
				CommonPropertyDefinitions.CharacteristicFilterPropertyDefinition,
				CommonPropertyDefinitions.MeasurementFilterPropertyDefinition,
				CommonPropertyDefinitions.PriorityPropertyDefinition,
				CommonPropertyDefinitions.NotableValuePolicyPropertyDefinition,
				CommonPropertyDefinitions.ThresholdTypePropertyDefinition,
				CommonPropertyDefinitions.AbsoluteThresholdPropertyDefinition,
				CommonPropertyDefinitions.RelativeThresholdPropertyDefinition
			};

			AvailableAlarmRuleSettings = new PropertyDefinitionCollectionBuilder
			                             {
				                             Categories = categories.ToImmutableDictionary(c => c.Id),
				                             Properties = properties.ToImmutableDictionary(e => e.Id)
			                             }.ToImmutable();
		}

		/// <summary>
		/// The rule definition carries no properties of its own.
		/// </summary>
		public override ImmutableDictionary<string, string> Properties { get; } = ImmutableDictionary<string, string>.Empty;

		public override PropertyDefinitionCollection AvailableAlarmRuleSettings { get; }

		/// <summary>
		/// The icon is named as an embedded resource, not as a file path.
		/// </summary>
		protected override string IconPath => "Images.alarm_MeasurementStatus.png";

		/// <summary>
		/// Only measurement creation, update and deletion events are accepted. Process itself only
		/// tells deletions apart from the other two.
		/// </summary>
		public override bool CanProcess(IBusinessEvent businessEvent)
		{
			return businessEvent.Type == BusinessEventType.MeasurementCreated
			       || businessEvent.Type == BusinessEventType.MeasurementUpdated
			       || businessEvent.Type == BusinessEventType.MeasurementDeleted;
		}

		public override void Process(IBusinessEvent businessEvent,
		                             IAlarmRule alarmRule,
		                             IConfigurationService configurationService,
		                             Backend.Application.AppServices.DataService.ISettingsService settingsService,
		                             IInspectionPlanService inspectionPlanService,
		                             IMeasurementService measurementService,
		                             INotificationService notificationService)
		{
			// Every dependency is checked before any service is called, so a null argument fails
			// without side effects.
			ObjectExtensions.ThrowIfNull(businessEvent, nameof(businessEvent));
			ObjectExtensions.ThrowIfNull(alarmRule, nameof(alarmRule));
			ObjectExtensions.ThrowIfNull(configurationService, nameof(configurationService));
			ObjectExtensions.ThrowIfNull(settingsService, nameof(settingsService));
			ObjectExtensions.ThrowIfNull(inspectionPlanService, nameof(inspectionPlanService));
			ObjectExtensions.ThrowIfNull(measurementService, nameof(measurementService));
			ObjectExtensions.ThrowIfNull(notificationService, nameof(notificationService));

			// Starts empty, so a deletion event, or a run where no measurements are found, sends
			// no additions.
			var upsertNotificationSets = new List<Notification.Notification>();
			// A deleted measurement has nothing left to evaluate, so its status is not computed.
			// Only the removal of its old notifications follows.
			if (businessEvent.Type != BusinessEventType.MeasurementDeleted)
			{
				var context = CreateContext(businessEvent, alarmRule, configurationService, settingsService, inspectionPlanService);
				// Characteristics is null when the event has no part id, and empty when no
				// characteristic passes the filters. Either way the method returns before building
				// a change set, so no notification is added or removed for this event.
				if (context.Characteristics == null || context.Characteristics.Count == 0)
				{
					return;
				}

				// The query is limited to the event's part, the filtered characteristic ids, and
				// the measurement criteria, which also carry the event's measurement ids.
				var measurements = measurementService.GetMeasurementsWithValues(context.PartUuid, context.Characteristics.Keys, context.MeasurementSearchCriteria);
				if (measurements.Count > 0)
				{
					// Each measurement yields at most one notification: its status is computed,
					// dropped if it does not reach the threshold, and otherwise turned into a
					// notification.
					upsertNotificationSets = measurements.Select(dataMeasurement => CalculateMeasurementStatus(dataMeasurement, context))
					                                     .Where(measurementStatus => ExceedsThreshold(measurementStatus, context.Configuration))
					                                     .Select(status => CreateNotification(status, context))
					                                     .ToList();
				}
			}

			// The condition matches stored notifications that reference any measurement named in
			// the event.
			var notificationCondition = NotificationService.NotificationFilter.NotificationCondition.Measurements.IsAnyIn(businessEvent.GetMeasurementUuids());

			// Every matching stored notification is queued for removal. A recomputed status
			// therefore replaces the old one, and a deleted measurement loses its notifications.
			var deleteNotificationSets = notificationService.ReadNotifications(notificationCondition).ToList();

			// The second collection of the change set is passed empty.
			var changeSet = new Common.NotificationChangeSet(
			                                                 upsertNotificationSets,
			                                                 Enumerable.Empty<Notification.Notification>(),
			                                                 deleteNotificationSets
			                                                );
			// ApplyReplacements runs on the change set with the HasSameSingleMeasurementReference
			// condition. It has to run before ApplyChangeSet so the service receives the adjusted
			// set.
			changeSet.ApplyReplacements(ReplacementConditions.HasSameSingleMeasurementReference);
			notificationService.ApplyChangeSet(changeSet);
		}

		/// <summary>
		/// Configuration and AlarmRule are always set. Every other field is filled only when the
		/// event carries a part id. Without one, the error is logged and the context returns with
		/// Characteristics null, which makes Process stop.
		/// </summary>
		private static MeasurementStatusContext CreateContext(IBusinessEvent businessEvent,
		                                                      IAlarmRule alarmRule,
		                                                      IConfigurationService configurationService,
		                                                      Backend.Application.AppServices.DataService.ISettingsService settingsService,
		                                                      IInspectionPlanService inspectionPlanService)
		{
			var context = new MeasurementStatusContext
			              {
				              AlarmRule = alarmRule,
				              Configuration = MeasurementStatusAlarmRuleConfiguration.Create(alarmRule)
			              };

			var partUuid = businessEvent.GetPartUuid();
			if (partUuid == null)
			{
				Log.Error("The business event has no part id set.");
				return context;
			}

			context.PartUuid = partUuid.Value;

			// PartPath is set only when the lookup returns exactly one part. With zero parts, or
			// more than one, it stays null.
			var parts = inspectionPlanService.GetParts(new[] { context.PartUuid });
			if (parts.Count == 1)
			{
				context.PartPath = parts.Single().Path;
			}

			// The tolerance limits and catalogs are read once here and shared by every measurement
			// evaluated for this event.
			context.ToleranceLimitsConfiguration = settingsService.GetToleranceLimitsConfiguration();

			context.Catalogs = configurationService.Catalogs;

			// Characteristics are filtered by the rule's attribute conditions and its name filter.
			// The third criterion is passed as null.
			context.CharacteristicSearchCriteria = new CharacteristicSearchCriteria(context.Configuration.CharacteristicFilterConditions, context.Configuration.CharacteristicNameFilter, null);
			// Keyed by Uuid so MeasurementStatus.Calculate can look characteristics up by id.
			// ToDictionary throws if the service returns the same Uuid twice.
			context.Characteristics = inspectionPlanService.GetCharacteristics(context.PartUuid, context.CharacteristicSearchCriteria)
			                                               .ToDictionary(c => c.Uuid);

			// Combines the rule's measurement attribute conditions with the measurement ids from
			// the event, so only the measurements this event touched are loaded.
			context.MeasurementSearchCriteria = new MeasurementSearchCriteria(context.Configuration.MeasurementFilterConditions, businessEvent.GetMeasurementUuids());

			return context;
		}

		/// <summary>
		/// Hands the measurement to MeasurementStatus.Calculate, together with the filtered
		/// characteristics, the configured policy, the tolerance limits and the catalogs taken from
		/// the context.
		/// </summary>
		private static MeasurementStatus CalculateMeasurementStatus(DataMeasurement dataMeasurement,
		                                                            MeasurementStatusContext context)
		{
			return MeasurementStatus.Calculate(dataMeasurement,
			                                   context.Characteristics,
			                                   context.Configuration.NotableValuePolicy,
			                                   context.ToleranceLimitsConfiguration,
			                                   context.Catalogs);
		}

		/// <summary>
		/// The threshold type chooses which figure of the status is compared, and reaching the
		/// threshold already counts. For example, with AbsoluteCount and a threshold of 3, a
		/// measurement with three notable characteristics passes and one with two does not. The
		/// relative types compare a ratio instead. Any other threshold type returns false, so that
		/// measurement never produces a notification.
		/// </summary>
		private static bool ExceedsThreshold(MeasurementStatus status,
		                                     MeasurementStatusAlarmRuleConfiguration configuration)
		{
			switch(configuration.ThresholdType)
			{
				case AlarmService.ThresholdType.RelativeToMeasured: return status.NotableValuesToMeasuredCharacteristics >= configuration.Threshold;
				case AlarmService.ThresholdType.RelativeToAll: return status.NotableValuesToAllCharacteristics >= configuration.Threshold;
				case AlarmService.ThresholdType.AbsoluteCount: return status.NotableValueCharacteristicUuids.Count >= configuration.Threshold;
				default: return false;
			}
		}

		/// <summary>
		/// Builds the notification for one measurement that passed the threshold. It starts from
		/// the rule's default properties, then adds the policy, the threshold type and the
		/// threshold value that was used.
		/// </summary>
		private Notification.Notification CreateNotification(MeasurementStatus status,
		                                                     MeasurementStatusContext context)
		{
			var properties = context.AlarmRule.CreateDefaultNotificationProperties();

			properties.Add(new NotificationProperty("PiWeb.Config.Measurement.NotableValuePolicy", context.Configuration.NotableValuePolicy.ToString()));
			properties.Add(new NotificationProperty("PiWeb.Config.Measurement.ThresholdType", context.Configuration.ThresholdType.ToString()));
			// The threshold value is stored under the relative key for both relative types and
			// under the absolute key for AbsoluteCount. Any other type adds no threshold property.
			switch(context.Configuration.ThresholdType)
			{
				case AlarmService.ThresholdType.RelativeToMeasured:
				case AlarmService.ThresholdType.RelativeToAll:
					properties.Add(new NotificationProperty("PiWeb.Config.Measurement.RelativeThreshold", context.Configuration.Threshold));
					break;
				case AlarmService.ThresholdType.AbsoluteCount:
					properties.Add(new NotificationProperty("PiWeb.Config.Measurement.AbsoluteThreshold", context.Configuration.Threshold));
					break;
			}

			// The same instant is used for both Created and SyncTimestamp, so the two are equal on
			// a new notification.
			var created = DateTimeOffset.UtcNow;
			var culture = context.AlarmRule.Language;
			// The subject uses the red-range wording only for AgainstRedRange. Every other policy
			// uses the yellow-range wording, filled with the part's display name.
			var subject = context.Configuration.NotableValuePolicy == AlarmService.NotableValuePolicy.AgainstRedRange
				              ? ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture, "Subject_RedRange", context.PartPath.DisplayName)
				              : ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture, "Subject_YellowRange", context.PartPath.DisplayName);


			var messageBuilder = new StringBuilder();
			// Only statuses accepted by ExceedsThreshold get here, and it returns false for any
			// other threshold type. One of these three cases therefore always writes the message
			// body.
			switch(context.Configuration.ThresholdType)
			{
				case AlarmService.ThresholdType.AbsoluteCount:
					AddMessageForAbsoluteThreshold(messageBuilder, culture, status, context);
					break;
				case AlarmService.ThresholdType.RelativeToMeasured:
					AddMessageForRelativeToMeasuredThreshold(messageBuilder, culture, status, context);
					break;
				case AlarmService.ThresholdType.RelativeToAll:
					AddMessageForRelativeToAllThreshold(messageBuilder, culture, status, context);
					break;
			}

			// The notification references the single measurement and its part, and only the
			// characteristics found notable, not every characteristic that was measured.
			var notification = new Notification.Notification(
			                                                 subject,
			                                                 messageBuilder.ToString(),
			                                                 properties)
			                   {
				                   AlarmRuleUuid = context.AlarmRule.Uuid,
				                   Type = "MeasurementStatus",
				                   Source = ResourceHelper.Get<MeasurementStatusAlarmRuleDefinition>("Name", culture),
				                   Priority = context.Configuration.Priority,
				                   Created = created,
				                   SyncTimestamp = created,
				                   CharacteristicUuids = status.NotableValueCharacteristicUuids.ToArray(),
				                   MeasurementUuids = new[] { status.Measurement.Uuid },
				                   PartUuids = new[] { status.Measurement.PartUuid }
			                   };
			return notification;

		}

		/// <summary>
		/// Writes the message in three parts. The first line is the measurement date, converted to
		/// local time and shown in the culture's short date pattern ("d"), followed by the part
		/// path. Then comes a blank line, then the condition line with the configured threshold.
		/// Last is the notable count, with no trailing newline.
		/// </summary>
		private static void AddMessageForAbsoluteThreshold(StringBuilder messageBuilder, CultureInfo culture, MeasurementStatus status, MeasurementStatusContext context)
		{
			messageBuilder.AppendLine(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
			                                                                                      "NotableMeasurementText",
			                                                                                      status.Measurement.TimeOrCreationDate.ToLocalTime().ToString("d", DateTimeFormatInfo.GetInstance(culture)),
			                                                                                      context.PartPath));
			messageBuilder.AppendLine();
			// The red-range resource keys apply only to AgainstRedRange, and the yellow-range keys
			// apply to every other policy, matching the choice made for the subject.
			if(context.Configuration.NotableValuePolicy == AlarmService.NotableValuePolicy.AgainstRedRange)
			{
				messageBuilder.AppendLine(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                      "ConditionText_AbsoluteThreshold_RedRange",
				                                                                                      context.Configuration.Threshold));
				messageBuilder.Append(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                  "DetailsText_AbsoluteThreshold_RedRange",
				                                                                                  status.NotableValueCharacteristicUuids.Count));
			}
			else
			{
				messageBuilder.AppendLine(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                      "ConditionText_AbsoluteThreshold_YellowRange",
				                                                                                      context.Configuration.Threshold));
				messageBuilder.Append(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                  "DetailsText_AbsoluteThreshold_YellowRange",
				                                                                                  status.NotableValueCharacteristicUuids.Count));
			}
		}

		/// <summary>
		/// Same layout as the absolute message, but the details also give the number of measured
		/// characteristics and the ratio of notable values to measured characteristics. That ratio
		/// is the figure ExceedsThreshold compared for this type.
		/// </summary>
		private static void AddMessageForRelativeToMeasuredThreshold(StringBuilder messageBuilder, CultureInfo culture, MeasurementStatus status, MeasurementStatusContext context)
		{
			messageBuilder.AppendLine(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
			                                                                                      "NotableMeasurementText",
			                                                                                      status.Measurement.TimeOrCreationDate.ToLocalTime().ToString("d", DateTimeFormatInfo.GetInstance(culture)),
			                                                                                      context.PartPath));
			messageBuilder.AppendLine();
			if(context.Configuration.NotableValuePolicy == AlarmService.NotableValuePolicy.AgainstRedRange)
			{
				messageBuilder.AppendLine(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                      "ConditionText_RelativeToMeasuredThreshold_RedRange",
				                                                                                      context.Configuration.Threshold));
				messageBuilder.Append(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                  "DetailsText_RelativeToMeasuredThreshold_RedRange",
				                                                                                  status.NotableValueCharacteristicUuids.Count,
				                                                                                  status.MeasuredCharacteristicsCount,
				                                                                                  status.NotableValuesToMeasuredCharacteristics));
			}
			else
			{
				messageBuilder.AppendLine(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                      "ConditionText_RelativeToMeasuredThreshold_YellowRange",
				                                                                                      context.Configuration.Threshold));
				messageBuilder.Append(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                  "DetailsText_RelativeToMeasuredThreshold_YellowRange",
				                                                                                  status.NotableValueCharacteristicUuids.Count,
				                                                                                  status.MeasuredCharacteristicsCount,
				                                                                                  status.NotableValuesToMeasuredCharacteristics));
			}
		}

		/// <summary>
		/// Same layout again, but the details use the total characteristic count and the ratio of
		/// notable values to all characteristics. That ratio is the figure ExceedsThreshold
		/// compared for RelativeToAll.
		/// </summary>
		private static void AddMessageForRelativeToAllThreshold(StringBuilder messageBuilder, CultureInfo culture, MeasurementStatus status, MeasurementStatusContext context)
		{
			messageBuilder.AppendLine(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
			                                                                                      "NotableMeasurementText",
			                                                                                      status.Measurement.TimeOrCreationDate.ToLocalTime().ToString("d", DateTimeFormatInfo.GetInstance(culture)),
			                                                                                      context.PartPath));

			messageBuilder.AppendLine();
			if(context.Configuration.NotableValuePolicy == AlarmService.NotableValuePolicy.AgainstRedRange)
			{
				messageBuilder.AppendLine(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                      "ConditionText_RelativeToAllThreshold_RedRange",
				                                                                                      context.Configuration.Threshold));
				messageBuilder.Append(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                  "DetailsText_RelativeToAllThreshold_RedRange",
				                                                                                  status.NotableValueCharacteristicUuids.Count,
				                                                                                  status.TotalCharacteristicsCount,
				                                                                                  status.NotableValuesToAllCharacteristics));
			}
			else
			{
				messageBuilder.AppendLine(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                      "ConditionText_RelativeToAllThreshold_YellowRange",
				                                                                                      context.Configuration.Threshold));
				messageBuilder.Append(ResourceHelper.Format<MeasurementStatusAlarmRuleDefinition>(culture,
				                                                                                  "DetailsText_RelativeToAllThreshold_YellowRange",
				                                                                                  status.NotableValueCharacteristicUuids.Count,
				                                                                                  status.TotalCharacteristicsCount,
				                                                                                  status.NotableValuesToAllCharacteristics));
			}
		}
	}
}
