/*
 * Builds data service search criteria and conditions from alarm settings and runs inspection plan
 * lookups against a backend passed in by the caller. The condition builders turn attribute filters
 * into And conditions and return null for a null filter, so criteria can carry no condition at
 * all. GetCharacteristicUuids chains the pieces: it finds the part's path, searches
 * characteristics below it with the filter and UUID restriction, then applies an optional name
 * filter in memory.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Paths;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	public static class ServiceAdapterHelper
	{
		/// <summary>
		/// Restricts an inspection plan search to the given parts; the Specified flag is set
		/// alongside the entity restriction.
		/// </summary>
		public static InspectionPlanSearchCriteria CreatePartSearchCriteria( Guid[] partUuids )
		{
			return new InspectionPlanSearchCriteria
			{
				UuidRestriction = partUuids,
				RestrictToEntity = RestrictToEntityType.Parts,
				RestrictToEntitySpecified = true
			};
		}

		public static InspectionPlanSearchCriteria CreateCharacteristicSearchCriteria( PathInformation startPath, CharacteristicSearchCriteria characteristicSearchCriteria )
		{
			return new InspectionPlanSearchCriteria
			{
				StartPath = startPath,
				RestrictToEntity = RestrictToEntityType.Characteristics,
				RestrictToEntitySpecified = true,
				UuidRestriction = characteristicSearchCriteria?.UuidRestriction,
				SearchCondition = CreateInspectionPlanSearchCondition( characteristicSearchCriteria?.Filter )
			};
		}

		/// <summary>
		/// All filter entries are ANDed, and an empty filter yields an And with no conditions
		/// rather than null.
		/// </summary>
		public static InspectionPlanSearchCondition CreateInspectionPlanSearchCondition( AttributeFilterConditions filter )
		{
			if( filter == null )
			{
				return null;
			}

			// Only wildcard-like operations get their value translated from user interface
			// wildcard syntax to database syntax; other values pass through unchanged.
			var conditions = filter.Select( f =>
				new InspectionPlanSearchAttributeCondition
				{
					Attribute = f.Key,
					Operation = f.Operation.FromRest(),
					Value = f.Operation == Api.DataService.Rest.Operation.IsLikeWithWildcards
						? FilterConditions.WildcardExpressionTranslator.UserInterfaceToDatabaseWildcardExpressionTranslator.Translate( f.Value )
						: f.Value
				} ).ToArray<InspectionPlanSearchBaseCondition>();

			return new InspectionPlanSearchCondition(
				new InspectionPlanSearchAnd { Conditions = conditions },
				InspectionPlanEntity.Characteristic );
		}

		/// <summary>
		/// Unlike the inspection plan builder, values are not wildcard-translated here.
		/// </summary>
		public static MeasurementSearchCondition CreateMeasurementSearchCondition( AttributeFilterConditions filter )
		{
			if( filter == null )
			{
				return null;
			}

			var conditions = filter.Select( f =>
				new MeasurementSearchAttributeCondition
				{
					Attribute = f.Key,
					Operation = f.Operation.FromRest(),
					Value = f.Value
				} ).ToArray<MeasurementSearchCondition>();

			return new MeasurementSearchAnd( conditions );
		}

		public static PathInformation GetPathForUuid( IDataServiceBackend dataServiceBackend, Guid uuid )
		{
			var searchCriteria = new InspectionPlanSearchCriteria
			{
				UuidRestriction = new[] { uuid },
				RequestedPartAttributes = new AttributeSelector( AllAttributeSelection.All )
			};

			// SingleOrDefault returns null when nothing matches and throws when the search yields
			// more than one entry.
			return dataServiceBackend.StreamedInspectionPlanSearch( searchCriteria ).SingleOrDefault()?.Path;
		}

		public static Guid[] GetCharacteristicUuids( IDataServiceBackend dataServiceBackend, Guid partUuid, CharacteristicSearchCriteria characteristicSearchCriteria )
		{
			// Null criteria and an unresolved part both return null rather than an empty array,
			// which keeps them distinct from a search that matched nothing.
			if( characteristicSearchCriteria == null )
			{
				return null;
			}

			var currentPath = GetPathForUuid( dataServiceBackend, partUuid );
			if( currentPath == null )
			{
				return null;
			}

			var searchCriteria = new InspectionPlanSearchCriteria
			{
				StartPath = currentPath,
				SearchCondition = CreateInspectionPlanSearchCondition( characteristicSearchCriteria.Filter ),
				UuidRestriction = characteristicSearchCriteria.UuidRestriction,
				RestrictToEntity = RestrictToEntityType.Characteristics,
				RestrictToEntitySpecified = true,
				RequestedCharacteristicAttributes = new AttributeSelector( AllAttributeSelection.All )
			};

			var characteristics = dataServiceBackend.StreamedInspectionPlanSearch( searchCriteria );

			// The name filter runs in memory on each characteristic's path name after the backend
			// search, not as part of the search condition.
			if( !string.IsNullOrEmpty( characteristicSearchCriteria?.NameFilter ) )
			{
				var nameFilter = new NameFilter( characteristicSearchCriteria.NameFilter );
				characteristics = characteristics.Where( c => nameFilter.Matches( c.Path.Name ) );
			}

			// The lazy query, including the name filter, runs here when the UUIDs are copied into
			// the array.
			return characteristics.Select( c => c.Uuid ).ToArray();
		}
	}
}
