/*
 * Supplies the shared parts of built-in alarm rule definitions. Identity comes from the concrete
 * type's GUID, and the localized name, description and category are looked up by type. Each
 * definition also gets an embedded icon and an empty binary with its MD5 hash. Subclasses decide
 * which business events they handle and how to process them. They can reuse helpers that fetch a
 * part's characteristics, all of them or those matching the rule's filters, while leaving out
 * those marked as attribute-value characteristics.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Images;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn
{
	public abstract class BuiltInAlarmRuleDefinitionBase : IAlarmRuleDefinition
	{
		protected static readonly ILog Log = LogManager.GetLogger( typeof( BuiltInAlarmRuleDefinitionBase ) );

		/// <summary>
		/// Taken from the runtime type, so every instance of one subclass reports the same UUID.
		/// </summary>
		public Guid Uuid => GetType().GUID;
		public virtual ushort RequiredFeatureLevel => 1;

		public string GetName( CultureInfo culture ) => ResourceHelper.Get( GetType(), "Name", culture );

		public string GetDescription( CultureInfo culture ) => ResourceHelper.Get( GetType(), "Description", culture );

		public string GetCategory( CultureInfo culture ) => ResourceHelper.Get( GetType(), "Category", culture );

		/// <summary>
		/// Read from embedded resources on each access; an unreadable icon yields a default,
		/// uninitialized array.
		/// </summary>
		public ImmutableArray<byte> Icon => AlarmRuleDefinitionIconExtensions.ReadImage( IconPath );

		public AlarmRuleDefinitionType Type => AlarmRuleDefinitionType.BuiltIn;
		/// <summary>
		/// Built-in definitions carry no binary, so the hash covers zero bytes.
		/// </summary>
		public ContentHash BinaryHash { get; } = ContentHash.MakeMd5Hash( new byte[0] );
		public byte[] Binary { get; } = new byte[0];
		public abstract ImmutableDictionary<string, string> Properties { get; }

		public abstract bool CanProcess( IBusinessEvent businessEvent );

		public abstract void Process(
			IBusinessEvent businessEvent,
			IAlarmRule alarmRule,
			IConfigurationService configurationService,
			ISettingsService settingsService,
			IInspectionPlanService inspectionPlanService,
			IMeasurementService measurementService,
			INotificationService notificationService
		);

		public virtual Settings.PropertyDefinitionCollection AvailableAlarmRuleSettings { get; } = Settings.PropertyDefinitionCollection.Empty;

		protected virtual string IconPath => AlarmRuleDefinitionIconExtensions.DefaultAlarmRuleDefinitionIconPath;

		/// <summary>
		/// True only when integer attribute 12004 equals 1; both characteristic helpers drop such
		/// characteristics.
		/// </summary>
		public static bool IsAttributeValueCharacteristic( InspectionPlanBase characteristic ) => characteristic.GetIntAttributeValue( 12004 ) == 1;

		/// <summary>
		/// An empty condition list with a blank or whitespace name filter counts as unfiltered; for
		/// example, a name filter of "  " alone gives false.
		/// </summary>
		protected static bool AreCharacteristicsFiltered( AlarmRuleConfiguration configuration ) => configuration.CharacteristicFilterConditions.Any() || !string.IsNullOrWhiteSpace( configuration.CharacteristicNameFilter );

		protected static IEnumerable<InspectionPlanBase> GetAllCharacteristics( IInspectionPlanService inspectionPlanService, Guid partUuid )
		{
			// Passes no search criteria and returns a lazy sequence, so the query runs each time
			// the result is enumerated.
			return inspectionPlanService.GetCharacteristics( partUuid, null )
				.Where( c => !IsAttributeValueCharacteristic( c ) );
		}

		protected static IEnumerable<InspectionPlanBase> GetFilteredCharacteristics( IInspectionPlanService inspectionPlanService, Guid partUuid, AlarmRuleConfiguration alarmRuleConfiguration )
		{
			var searchCriteria = new CharacteristicSearchCriteria( alarmRuleConfiguration.CharacteristicFilterConditions, alarmRuleConfiguration.CharacteristicNameFilter, null );
			// Materialized with ToList, unlike GetAllCharacteristics, so the service query runs
			// here once.
			return inspectionPlanService.GetCharacteristics( partUuid, searchCriteria )
				.Where( c => !IsAttributeValueCharacteristic( c ) )
				.ToList();
		}
	}
}
