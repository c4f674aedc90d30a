/*
 * Answers measurement queries for one part by translating the caller's search criteria into data
 * service criteria and running streamed searches on the injected backend. Every public method
 * starts from BuildMeasurementSearchCriteria, which fixes the part and copies the optional UUID
 * restriction and attribute filter. The value-returning methods then convert that to data search
 * criteria and add characteristic, time, ordering and limit restrictions. Each backend stream is
 * materialized into an array or list before returning. The range method runs up to three searches
 * in sequence and stitches their results into one time-ordered list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data;
using DataServiceMeasurementSearchCriteria = Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	public class MeasurementServiceAdapter : IMeasurementService
	{
		#region constructor

		private readonly IDataServiceBackend _DataServiceBackend;

		public MeasurementServiceAdapter( IDataServiceBackend dataServiceBackend )
		{
			_DataServiceBackend = dataServiceBackend ?? throw new ArgumentNullException( nameof( dataServiceBackend ) );
		}

		#endregion

		#region private

		/// <summary>
		/// Null criteria are allowed: the UUID restriction and filter both fall through as null, so
		/// only the part restriction applies, given as a one-element array.
		/// </summary>
		private static DataServiceMeasurementSearchCriteria BuildMeasurementSearchCriteria( Guid partUuid, MeasurementSearchCriteria measurementSearchCriteria )
		{
			return new DataServiceMeasurementSearchCriteria
			{
				PartUuid = new[] { partUuid },
				MeasurementUuid = measurementSearchCriteria?.UuidRestriction,
				SearchCondition = ServiceAdapterHelper.CreateMeasurementSearchCondition( measurementSearchCriteria?.Filter )
			};
		}
		#endregion

		#region IMeasurementService

		public IReadOnlyCollection<SimpleMeasurement> GetMeasurements( Guid partUuid, MeasurementSearchCriteria measurementSearchCriteria = null )
		{
			var dataServiceSearchCriteria = BuildMeasurementSearchCriteria( partUuid, measurementSearchCriteria );

			// Only the Value of each streamed result is kept in the returned array.
			return _DataServiceBackend.StreamedMeasurementSearch( dataServiceSearchCriteria ).Select( m => m.Value ).ToArray();
		}

		public IReadOnlyCollection<DataMeasurement> GetMeasurementsWithValues( Guid partUuid, IEnumerable<Guid> characteristicUuids = null,
			MeasurementSearchCriteria measurementSearchCriteria = null )
		{
			var dataServiceSearchCriteria = BuildMeasurementSearchCriteria( partUuid, measurementSearchCriteria ).ToDataSearchCriteria();
			// The filter is rebuilt and converted to its data search form here, replacing whatever
			// condition the conversion on the previous line carried over.
			dataServiceSearchCriteria.SearchCondition = ServiceAdapterHelper.CreateMeasurementSearchCondition( measurementSearchCriteria?.Filter ).ToDataSearchCondition();
			// A null characteristic list leaves CharUuid untouched, while an empty list is still
			// assigned and passed on.
			if( characteristicUuids != null )
			{
				dataServiceSearchCriteria.CharUuid = characteristicUuids.ToArray();
			}

			return _DataServiceBackend.StreamedDataSearch( dataServiceSearchCriteria ).ToArray();
		}

		public IReadOnlyCollection<DataMeasurement> GetMeasurementsWithValuesFromRange( Guid partUuid, DateTimeOffset from, DateTimeOffset to, IEnumerable<Guid> characteristicUuids = null,
			MeasurementSearchCriteria measurementSearchCriteria = null, int overhangCount = 0 )
		{
			var dataServiceSearchCriteria = BuildMeasurementSearchCriteria( partUuid, measurementSearchCriteria ).ToDataSearchCriteria();
			// When no condition results from the filter, an empty And stands in, so the composed
			// conditions below always have a third operand.
			var searchConditionOriginal = ServiceAdapterHelper.CreateMeasurementSearchCondition( measurementSearchCriteria?.Filter ).ToDataSearchCondition() ?? new DataSearchAnd();
			if( characteristicUuids != null )
			{
				dataServiceSearchCriteria.CharUuid = characteristicUuids.ToArray();
			}

			// Times are sent as round-trip ISO 8601 strings in the invariant culture, so offset
			// and fractional seconds are kept and the format does not depend on the server locale.
			var fromString = from.ToString( "o", CultureInfo.InvariantCulture );
			var toString = to.ToString( "o", CultureInfo.InvariantCulture );

			// Both bounds are inclusive, so a measurement taken exactly at from or to belongs to
			// the main range.
			dataServiceSearchCriteria.SearchCondition = new DataSearchAnd(
				new DataSearchAttributeCondition { Attribute = WellKnownKeys.MeasuringTime, Operation = Operation.GreaterThanOrEquals, Value = fromString },
				new DataSearchAttributeCondition { Attribute = WellKnownKeys.MeasuringTime, Operation = Operation.LessThanOrEquals, Value = toString },
				searchConditionOriginal );

			dataServiceSearchCriteria.Order = new[]
			{
				new Order( WellKnownKeys.MeasuringTime, OrderDirection.Ascending, Entity.MeasurementHistory )
			};

			// The range query runs before any LimitResult is set in this method and is sorted
			// ascending by measuring time.
			var measurements = _DataServiceBackend.StreamedDataSearch( dataServiceSearchCriteria ).ToList();

			// Overhang adds context around the range. Example: overhangCount 2 yields up to two
			// measurements just before from, then the full range, then up to two just after to,
			// all ascending.
			if( overhangCount > 0 )
			{
				// This limit stays set for both following searches, capping each side separately.
				dataServiceSearchCriteria.LimitResult = overhangCount;

				dataServiceSearchCriteria.Order = new[]
				{
					new Order( WellKnownKeys.MeasuringTime, OrderDirection.Descending, Entity.MeasurementHistory )
				};

				// Strictly less than from, so no measurement of the main range is fetched twice.
				dataServiceSearchCriteria.SearchCondition = new DataSearchAnd(
					new DataSearchAttributeCondition { Attribute = WellKnownKeys.MeasuringTime, Operation = Operation.LessThan, Value = fromString },
					searchConditionOriginal );

				// The descending search returns the nearest earlier measurements first; reversing
				// restores ascending order before they are prepended.
				measurements.InsertRange( 0, _DataServiceBackend.StreamedDataSearch( dataServiceSearchCriteria ).Reverse() );

				dataServiceSearchCriteria.Order = new[]
				{
					new Order( WellKnownKeys.MeasuringTime, OrderDirection.Ascending, Entity.MeasurementHistory )
				};

				// Strictly greater than to, again excluding the range; ascending order plus the
				// limit returns the nearest later measurements.
				dataServiceSearchCriteria.SearchCondition = new DataSearchAnd(
					new DataSearchAttributeCondition { Attribute = WellKnownKeys.MeasuringTime, Operation = Operation.GreaterThan, Value = toString },
					searchConditionOriginal );

				measurements.AddRange( _DataServiceBackend.StreamedDataSearch( dataServiceSearchCriteria ) );
			}

			return measurements;
		}

		public IReadOnlyList<DataMeasurement> GetAdjacentMeasurementsWithValues( Guid partUuid, DateTimeOffset referenceDate, SearchDirection searchDirection, uint numberOfMeasurements,
			IEnumerable<Guid> characteristicUuids = null, MeasurementSearchCriteria measurementSearchCriteria = null )
		{
			var dataServiceSearchCriteria = BuildMeasurementSearchCriteria( partUuid, measurementSearchCriteria ).ToDataSearchCriteria();
			var searchConditions = new List< DataSearchCondition >();
			// Only a non-null filter condition joins the And, so the time bound may be its only
			// operand.
			if (dataServiceSearchCriteria.SearchCondition != null)
			{
				searchConditions.Add( dataServiceSearchCriteria.SearchCondition );
			}
			// Preceding searches at or before the reference date and any other direction at or
			// after it, so a measurement exactly at the reference date is included either way.
			var operation = searchDirection == SearchDirection.Preceding ? Operation.LessThanOrEquals : Operation.GreaterThanOrEquals;
			var formatedDate = referenceDate.ToString( "o", CultureInfo.InvariantCulture );
			searchConditions.Add( new DataSearchAttributeCondition { Attribute = WellKnownKeys.MeasuringTime, Operation = operation, Value = formatedDate } );
			dataServiceSearchCriteria.SearchCondition = new DataSearchAnd(searchConditions.ToArray());
			if( characteristicUuids != null )
			{
				dataServiceSearchCriteria.CharUuid = characteristicUuids.ToArray();
			}

			// The limit combined with the sort below turns the search into a nearest-N query.
			dataServiceSearchCriteria.LimitResult = (int)numberOfMeasurements;

			// Preceding sorts descending so the limit keeps the measurements closest to the
			// reference date, which leaves the result newest first. Example: measurements at
			// 08:00, 09:00 and 10:00, reference 09:30, two requested, Preceding returns 09:00 then
			// 08:00.
			var orderDirection = searchDirection == SearchDirection.Preceding ? OrderDirection.Descending : OrderDirection.Ascending;
			dataServiceSearchCriteria.Order = new[]
			{
				new Order( WellKnownKeys.MeasuringTime, orderDirection, Entity.MeasurementHistory )
			};

			return _DataServiceBackend.StreamedDataSearch( dataServiceSearchCriteria ).ToArray();
		}

		#endregion
	}
}
