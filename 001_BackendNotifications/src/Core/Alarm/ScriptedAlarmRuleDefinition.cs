using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Images;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Application;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Enums;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Events;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Notification;
using Zenlelio.WELVIREL.PiWeb.Extensions.Packaging.Core;
using Zenlelio.WELVIREL.PiWeb.Extensions.RuntimePool.Application;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm
{
	/// <summary>
	/// Alarm rule definition backed by a package binary. A binary that cannot be read still yields
	/// an instance, and the failure is reported through Messages.
	/// </summary>
	public class ScriptedAlarmRuleDefinition : IAlarmRuleDefinition
	{
		private readonly AlarmRuleDefinitionPackage _Package;
		private readonly AlarmRuleDefinitionRuntimeResources _RuntimeResources;
		private readonly RuntimePool _RuntimePool;

		public ScriptedAlarmRuleDefinition(Guid uuid, IAlarmRuleDefinitionBinaryReader binaryReader,
			AlarmRuleDefinitionRuntimeResourcesFactory resourceFactory, byte[] ruleImplementation, RuntimePool runtimePool)
		{
			// Everything set before the try block is independent of the package contents, so these
			// values stay valid when reading fails. PackageId falls back to "unknown" 1.0.0.
			_RuntimePool = runtimePool;
			Uuid = uuid;
			Icon = AlarmRuleDefinitionIconExtensions.GetAlarmRuleDefinitionDefaultIcon();
			Binary = ruleImplementation;
			// The hash is taken over the raw bytes, whether or not they can be read as a package.
			BinaryHash = ContentHash.MakeMd5Hash(ruleImplementation);
			// Always empty; no settings are taken from the package.
			AvailableAlarmRuleSettings = new PropertyDefinitionCollectionBuilder().ToImmutable();
			PackageId = new PackageId("unknown", new SemVer.Version(1, 0, 0));

			var messages = new List<Logging.LogAdapter.CategoryLog.CategoryMessage>();
			try
			{
				_Package = binaryReader.ReadPackage(uuid, ruleImplementation);
				_RuntimeResources = resourceFactory.MakeResources(_Package);
				PackageId = new PackageId(_Package.PackageProperties.Name, _Package.PackageProperties.Version);
				// Properties keeps its empty default unless the package was read and its resources
				// were created.
				Properties = PackageIdHelper.ToDictionary(PackageUtils.GetId(_Package)).ToImmutableDictionary();
			}
			catch (Exception ex) when (ex is PackagingException || ex is Exceptions.AlarmRuleDefinitionServiceException)
			{
				messages.Add(new Logging.LogAdapter.CategoryLog.CategoryMessage(Logging.LogAdapter.CategoryLog.Severity.Error, "load", "Cannot read alarm rule: " + ex.Message));
			}

			// If reading succeeded but resource creation failed, the error message comes first,
			// followed by the package's own load messages.
			if (_Package != null) messages.AddRange(_Package.LoadInfos.LoadMessages);
			if (_RuntimeResources != null) messages.AddRange(_RuntimeResources.LoadInfos.LoadMessages);
			Messages = messages.ToImmutableList();
		}

		public ushort RequiredFeatureLevel => 0;

		/// <summary>
		/// Gets the package identifier.
		/// </summary>
		/// <value>
		/// The package identifier.
		/// </value>
		public PackageId PackageId { get; }

		/// <summary>
		/// Gets the load messages.
		/// </summary>
		/// <value>
		/// The load messages.
		/// </value>
		public ImmutableList<Logging.LogAdapter.CategoryLog.CategoryMessage> Messages { get; }

		/// <summary>
		/// Only the three measurement events are mapped; any other business event yields null.
		/// </summary>
		private static AlarmEvent MapBusinessEvent(IBusinessEvent businessEvent)
		{
			switch (businessEvent)
			{
				case Core.Events.MeasurementsCreatedEvent createdEvent:
					return new Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Events.MeasurementsCreatedEvent(createdEvent.Created, createdEvent.ParentPartId, createdEvent.MeasurementIds);

				case Core.Events.MeasurementsChangedEvent changedEvent:
					return new Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Events.MeasurementsChangedEvent(changedEvent.Created, changedEvent.ParentPartId, changedEvent.MeasurementIds);

				case Core.Events.MeasurementsDeletedEvent deletedEvent:
					return new Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Events.MeasurementsDeletedEvent(deletedEvent.Created, deletedEvent.MeasurementIds);
			}

			return null;
		}

		private static IEnumerable<Core.Notification.Notification> MapNotifications(IEnumerable<Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Notification.Notification> notifications)
		{
			// Materialized so that each notification, and with it its timestamp, is created
			// exactly once even if the result is enumerated several times.
			return notifications.Select(MapNotification).ToList();
		}

		private static Core.Notification.Notification MapNotification(Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Notification.Notification notification)
		{
			// A single clock reading is used for both Created and SyncTimestamp, so the two are
			// equal.
			var createdTimestamp = DateTimeOffset.UtcNow;
			return new Core.Notification.Notification(notification.Subject, notification.Message, MapNotificationProperties(notification.NotificationAttributes))
			{
				Type = string.Empty,
				Source = notification.Source,
				Created = createdTimestamp,
				SyncTimestamp = createdTimestamp,
				Priority = MapNotificationPriority(notification.Priority)
			};
		}

		private static AlarmService.Priority MapNotificationPriority(NotificationPriority notificationPriority)
		{
			switch (notificationPriority)
			{
				case NotificationPriority.Low:
					return AlarmService.Priority.Low;
				case NotificationPriority.Normal:
					return AlarmService.Priority.Normal;
				case NotificationPriority.High:
					return AlarmService.Priority.High;
				case NotificationPriority.Critical:
					return AlarmService.Priority.Critical;
				default:
					// A priority without a mapping throws instead of falling back to a default.
					throw new InvalidOperationException($"Unknown notification priority '{notificationPriority}'.");
			}
		}

		private static IEnumerable<Core.Notification.NotificationProperty> MapNotificationProperties(IEnumerable<NotificationAttribute> notificationAttributes)
		{
			return notificationAttributes.Select(attribute => new Core.Notification.NotificationProperty(attribute.Key, attribute.Value)).ToList();
		}

		/// <summary>
		/// Gets the universal unique identifier of this alarm rule definition.
		/// </summary>
		public Guid Uuid { get; }

		/// <summary>
		/// Gets the name of this alarm rule definition in a requested culture.
		/// </summary>
		public string GetName(CultureInfo culture)
		{
			// When the package could not be read, null is passed on as the localized text source.
			return LocalizationHelper.GetLocalString(_Package?.AlarmRuleDefinitionProperties.Display, culture);
		}

		/// <summary>
		/// Gets the description of this alarm rule definition in a requested culture.
		/// </summary>
		public string GetDescription(CultureInfo culture)
		{
			return LocalizationHelper.GetLocalString(_Package?.AlarmRuleDefinitionProperties.Description, culture);
		}

		/// <summary>
		/// Gets the category of this alarm rule definition in a requested culture.
		/// </summary>
		public string GetCategory(CultureInfo culture)
		{
			return LocalizationHelper.GetLocalString(_Package?.AlarmRuleDefinitionProperties.Category, culture);
		}

		/// <summary>
		/// Gets the icon of this alarm rule definition.
		/// </summary>
		public ImmutableArray<byte> Icon { get; }

		/// <summary>
		/// Gets the type of this alarm rule definition.
		/// </summary>
		public AlarmRuleDefinitionType Type => AlarmRuleDefinitionType.Scripted;

		/// <summary>
		/// Gets the properties of this alarm rule definition.
		/// </summary>
		public ImmutableDictionary<string, string> Properties { get; } = ImmutableDictionary<string, string>.Empty;

		/// <summary>
		/// Gets the md5 hash of the package binaries.
		/// </summary>
		public ContentHash BinaryHash { get; }

		/// <summary>
		/// Gets the package binaries.
		/// </summary>
		public byte[] Binary { get; }

		/// <summary>
		/// Gets the available <see cref="IAlarmRule"/> settings of this alarm rule definition.
		/// </summary>
		public PropertyDefinitionCollection AvailableAlarmRuleSettings { get; }

		/// <summary>
		/// Indicates whether given business event can be processed.
		/// </summary>
		/// <param name="businessEvent">The business event to process.</param>
		/// <returns><c>true</c> if this business event can be processed; otherwise, <c>false</c>.</returns>
		public bool CanProcess(IBusinessEvent businessEvent)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Process the given business event.
		/// </summary>
		/// <param name="businessEvent">The business event to process.</param>
		/// <param name="alarmRule">The alarm rule.</param>
		/// <param name="configurationService">The configuration service.</param>
		/// <param name="settingsService">The settings service.</param>
		/// <param name="inspectionPlanService">The inspection plan service.</param>
		/// <param name="measurementService">The measurement Service.</param>
		/// <param name="notificationService">The notification service.</param>
		public void Process(IBusinessEvent businessEvent, IAlarmRule alarmRule, IConfigurationService configurationService, ISettingsService settingsService, IInspectionPlanService inspectionPlanService, IMeasurementService measurementService, INotificationService notificationService)
		{
			using (_RuntimePool.BorrowRuntime())
			{
				var mappedBusinessEvent = MapBusinessEvent(businessEvent);
			}
		}
	}
}
