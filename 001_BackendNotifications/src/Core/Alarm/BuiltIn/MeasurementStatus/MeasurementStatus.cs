/*
 * Counts, for one measurement, the characteristics that have a measured value and appear in the
 * supplied dictionary, and records which of them are notable under the chosen policy. These counts
 * are also exposed as whole-number percentages. Calculate walks the measurement's characteristics
 * and asks IsNotableValue about each counted one. IsNotableValue builds a value status provider
 * for that characteristic and compares the returned status against the policy. The resulting
 * object is read-only once Calculate has built it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.MeasurementStatus
{
	using MeasuredValueStatus = Metrology.ValueStatus.MeasuredValueStatus;

	internal class MeasurementStatus
	{
		/// <summary>
		/// Reachable only through Calculate; the notable UUIDs are copied into an immutable list so
		/// the set built there is not shared.
		/// </summary>
		private MeasurementStatus( DataMeasurement measurement, IEnumerable<Guid> notableValueCharacteristicUuids, int totalCharacteristicsCount, int measuredCharacteristicsCount )
		{
			TotalCharacteristicsCount = totalCharacteristicsCount;
			MeasuredCharacteristicsCount = measuredCharacteristicsCount;
			NotableValueCharacteristicUuids = ImmutableList<Guid>.Empty.AddRange( notableValueCharacteristicUuids );
			Measurement = measurement;
		}

		public int TotalCharacteristicsCount { get; }
		public int MeasuredCharacteristicsCount { get; }
		public ImmutableList<Guid> NotableValueCharacteristicUuids { get; }
		public DataMeasurement Measurement { get; }

		/// <summary>
		/// Integer arithmetic truncates the share, e.g. 3 notable of 8 characteristics gives 300 /
		/// 8 = 37. The denominator is the full dictionary size, so characteristics this measurement
		/// did not measure still lower the percentage.
		/// </summary>
		public int NotableValuesToAllCharacteristics => NotableValueCharacteristicUuids.Count * 100 / TotalCharacteristicsCount;
		/// <summary>
		/// Uses only the characteristics Calculate actually counted, e.g. 3 notable of 4 measured
		/// gives 75, even when the dictionary holds 8.
		/// </summary>
		public int NotableValuesToMeasuredCharacteristics => NotableValueCharacteristicUuids.Count * 100 / MeasuredCharacteristicsCount;

		public static MeasurementStatus Calculate( DataMeasurement measurement,
		                                           IDictionary<Guid, InspectionPlanCharacteristic> characteristics,
		                                           AlarmService.NotableValuePolicy policy,
		                                           ToleranceLimitsConfiguration toleranceLimitsConfiguration,
		                                           CatalogCollection catalogs )
		{
			// A set, so a UUID that repeats within the measurement is recorded as notable once,
			// while the measured count below still increments for each occurrence.
			var notableValueCharacteristicUuids = new HashSet<Guid>();
			var measuredCharacteristicsCount = 0;

			foreach( var characteristic in measurement.Characteristics )
			{
				if( characteristic.Value?.MeasuredValue == null )
				{
					continue;
				}

				// Characteristics absent from the dictionary are ignored completely, counting
				// neither as measured nor as notable.
				if( !characteristics.TryGetValue( characteristic.Uuid, out var inspectionPlanCharacteristic ) )
				{
					continue;
				}

				measuredCharacteristicsCount++;

				if( IsNotableValue( characteristic.Value.MeasuredValue.Value,
				                    inspectionPlanCharacteristic,
				                    policy,
				                    toleranceLimitsConfiguration,
				                    catalogs ) )
				{
					notableValueCharacteristicUuids.Add( characteristic.Uuid );
				}
			}

			// The total passed here is the dictionary size, not the number of characteristics
			// present in the measurement.
			return new MeasurementStatus( measurement,
			                              notableValueCharacteristicUuids,
			                              characteristics.Count,
			                              measuredCharacteristicsCount );
		}

		private static bool IsNotableValue( double value, IAttributeItem characteristic, AlarmService.NotableValuePolicy policy, ToleranceLimitsConfiguration toleranceLimitsConfiguration, CatalogCollection catalogs )
		{
			// Only these two policies are handled; any other value falls through to the exception.
			if( policy == AlarmService.NotableValuePolicy.AgainstRedRange || policy == AlarmService.NotableValuePolicy.AgainstYellowRange )
			{
				var valueStatusProvider = GetValueStatusProvider( characteristic, toleranceLimitsConfiguration, catalogs );
				var measurementValueStatus = valueStatusProvider.GetStatus( value );

				if( policy == AlarmService.NotableValuePolicy.AgainstRedRange )
				{
					// Red range: only a value outside the tolerance counts.
					return measurementValueStatus == MeasuredValueStatus.OutsideTheTolerance;
				}

				// Yellow range is wider: a control-limit violation counts as well as a tolerance
				// violation.
				return measurementValueStatus is MeasuredValueStatus.OutsideTheControlLimit or MeasuredValueStatus.OutsideTheTolerance;
			}

			throw new InvalidOperationException( $"Unknown notable value policy: {policy}" );
		}

		/// <summary>
		/// A new provider is built for every counted characteristic; the attribute provider reads
		/// limits from that characteristic, and the catalog provider resolves entries from the
		/// shared collection.
		/// </summary>
		private static IValueStatusProvider GetValueStatusProvider( IAttributeItem characteristic, ToleranceLimitsConfiguration limitConfiguration, CatalogCollection catalogCollection )
		{
			var attributeValueProvider = new AttributeValueProvider( characteristic, null, null );
			var catalogEntryValueProvider = new CatalogEntryValueProvider( catalogCollection );

			return new ValueStatusProvider( attributeValueProvider, catalogEntryValueProvider, limitConfiguration );
		}
	}
}
