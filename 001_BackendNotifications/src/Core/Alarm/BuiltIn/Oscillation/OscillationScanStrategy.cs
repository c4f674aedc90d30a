/*
 * Finds, for one characteristic, a run of measurements whose values alternate up and down,
 * scanning left toward earlier and right toward later times. Each direction has its own Context
 * holding the pending candidate, its value, the expected next tendency and the measurements
 * accepted so far. EvaluateMeasurement takes one measurement at a time for a direction and returns
 * whether scanning that way should continue. Both directions write to two dictionaries that record
 * which measurements were settled or partially settled. After scanning, CreateResult must be
 * called. It accepts any pending candidates, then returns either one joined pattern or up to two
 * separate ones in chronological order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Oscillation
{
	internal class OscillationScanStrategy : IScanStrategy<OscillationPattern>
	{
		private readonly Guid _CharacteristicUuid;

		/// <summary>
		/// Separate contexts keep left and right progress independent even though they share the
		/// settled dictionaries.
		/// </summary>
		private readonly Context _LeftPatternContext = new Context();
		private readonly Context _RightPatternContext = new Context();

		/// <summary>
		/// Keyed by UUID, so a measurement reported by both directions, or reported twice, is
		/// stored once.
		/// </summary>
		private readonly Dictionary<Guid, DataMeasurement> _SettledMeasurements = new Dictionary<Guid, DataMeasurement>();
		private readonly Dictionary<Guid, DataMeasurement> _PartiallySettledMeasurements = new Dictionary<Guid, DataMeasurement>();

		public OscillationScanStrategy( Guid characteristicUuid )
		{
			_CharacteristicUuid = characteristicUuid;
		}

		public bool EvaluateMeasurement( DataMeasurement nextMeasurement, ScanDirection direction )
		{
			if( nextMeasurement == null )
			{
				throw new ArgumentNullException( nameof(nextMeasurement) );
			}

			var context = GetContext( direction );

			// A measurement without a time cannot be ordered, so it is settled and stops this
			// direction before its value is even checked.
			if( !nextMeasurement.Time.HasValue )
			{
				return EvaluateMeasurementWithoutTime( nextMeasurement );
			}

			// A measurement without a value for this characteristic is settled; scanning continues
			// past it only once a candidate exists.
			if( !nextMeasurement.TryGetMeasuredValue( _CharacteristicUuid, out var nextMeasuredValue ) )
			{
				return EvaluateMeasurementWithoutValue( nextMeasurement, context );
			}

			if( context.CurrentCandidate == null )
			{
				return EvaluateFirstMeasurement( nextMeasurement, nextMeasuredValue, context );
			}

			// Two measurements with the same time cannot be ordered, so both are settled, the
			// candidate is dropped and this direction stops.
			if( context.CurrentCandidate.HaveEqualTime( nextMeasurement ) )
			{
				return EvaluateEqualTimeMeasurement( nextMeasurement, context );
			}

			// Throws when a measurement runs against the scan direction; equal times were already
			// handled above.
			ValidateMeasurementDate( nextMeasurement, direction, context );

			// A repeated value within 1e-12 stops the scan but leaves the candidate pending, so
			// CreateResult still accepts it.
			if( nextMeasuredValue.IsEqualTo( context.CurrentCandidateValue!.Value, 1e-12 ) )
			{
				return false;
			}

			return EvaluatePatternMeasurement( nextMeasurement, nextMeasuredValue, context );
		}

		private Context GetContext( ScanDirection direction )
		{
			return direction == ScanDirection.Left
				       ? _LeftPatternContext
				       : _RightPatternContext;
		}

		private bool EvaluateMeasurementWithoutTime( DataMeasurement nextMeasurement )
		{
			_SettledMeasurements[nextMeasurement.Uuid] = nextMeasurement;
			return false;
		}

		private bool EvaluateMeasurementWithoutValue( DataMeasurement nextMeasurement, Context context )
		{
			_SettledMeasurements[nextMeasurement.Uuid] = nextMeasurement;
			return context.CurrentCandidate != null;
		}

		private static bool EvaluateFirstMeasurement( DataMeasurement measurement, double measuredValue, Context context )
		{
			context.CurrentCandidate = measurement;
			context.CurrentCandidateValue = measuredValue;
			return true;
		}

		private bool EvaluateEqualTimeMeasurement( DataMeasurement measurement, Context context )
		{
			_SettledMeasurements[context.CurrentCandidate!.Uuid] = context.CurrentCandidate;
			context.CurrentCandidate = null;
			context.CurrentCandidateValue = null;
			_SettledMeasurements[measurement.Uuid] = measurement;

			return false;
		}

		private static void ValidateMeasurementDate( DataMeasurement measurement, ScanDirection direction, Context context )
		{
			if( direction == ScanDirection.Right && context.CurrentCandidate!.HasLaterTime( measurement ) )
			{
				throw new InvalidOperationException( "Cannot add measurement with earlier date to an oscillation running to the right." );
			}

			if( direction == ScanDirection.Left && measurement.HasLaterTime( context.CurrentCandidate! ) )
			{
				throw new InvalidOperationException( "Cannot add measurement with later date to an oscillation running to the left." );
			}
		}

		/// <summary>
		/// CurrentTendency holds the direction the next step is expected to take, and
		/// DetectTendency(candidate, next) yields the opposite of the actual step. A switch
		/// therefore means the step went the expected way. Trace 10, 8, 12, 15: 8 sets Descending,
		/// then flips to Ascending and accepts 10. Next, 12 is accepted, 8 is added and Descending
		/// is expected. Finally 15 rises again, so 12 closes the pattern [10, 8, 12] and the scan
		/// stops.
		/// </summary>
		private bool EvaluatePatternMeasurement( DataMeasurement nextMeasurement, double nextMeasuredValue, Context context )
		{
			bool isTendencySwitch;
			// On the first step the actual direction is stored here and immediately flipped below,
			// so the expectation always alternates.
			if( context.CurrentTendency == ValueTendency.None )
			{
				context.CurrentTendency = DetectTendency( nextMeasuredValue, context.CurrentCandidateValue!.Value );
				isTendencySwitch = true;
			}
			else
			{
				isTendencySwitch = DetectTendency( context.CurrentCandidateValue!.Value, nextMeasuredValue ) != context.CurrentTendency;
			}

			if( isTendencySwitch )
			{
				context.PatternMeasurements.Add( context.CurrentCandidate );
				_SettledMeasurements[context.CurrentCandidate!.Uuid] = context.CurrentCandidate;

				//switch trend between measurement i and i+1
				context.CurrentCandidate = nextMeasurement;
				context.CurrentCandidateValue = nextMeasuredValue;
				context.CurrentTendency = context.CurrentTendency == ValueTendency.Ascending
					                          ? ValueTendency.Descending
					                          : ValueTendency.Ascending;

				return true;
			}

			// The step broke the alternation, so the candidate ends the pattern and is marked only
			// partially settled, while the breaking measurement is left unrecorded.
			context.PatternMeasurements.Add( context.CurrentCandidate );
			_PartiallySettledMeasurements[context.CurrentCandidate!.Uuid] = context.CurrentCandidate;

			context.CurrentCandidate = null;
			context.CurrentCandidateValue = null;

			return false;
		}

		/// <summary>
		/// Equal values count as ascending; EvaluateMeasurement filters near-equal values first,
		/// but IsSingleContinuousOscillation calls this without that filter.
		/// </summary>
		private static ValueTendency DetectTendency( double currentMeasuredValue, double boundaryValue )
		{
			return currentMeasuredValue < boundaryValue
				       ? ValueTendency.Descending
				       : ValueTendency.Ascending;
		}

		public PatternScanResult<OscillationPattern> CreateResult()
		{
			// Pending candidates become the last pattern members and are settled before any
			// pattern is built.
			AcceptCandidate( _LeftPatternContext );
			AcceptCandidate( _RightPatternContext );

			var patterns = new List<OscillationPattern>();

			if( IsSingleContinuousOscillation() )
			{
				var measurements = GetCombinedOscillationMeasurements();
				patterns.Add( new OscillationPattern( measurements ) );
			}
			else
			{
				// Right measurements are already chronological, while left ones were gathered
				// backwards in time and are reversed.
				if( _RightPatternContext.PatternMeasurements.Count > 0 )
				{
					var measurements = _RightPatternContext.PatternMeasurements;
					patterns.Add( new OscillationPattern( measurements ) );
				}

				if( _LeftPatternContext.PatternMeasurements.Count > 0 )
				{
					var measurements = _LeftPatternContext.PatternMeasurements
					                                      .AsEnumerable()
					                                      .Reverse()
					                                      .ToList();
					patterns.Add( new OscillationPattern( measurements ) );
				}
			}

			return new PatternScanResult<OscillationPattern>( patterns, _SettledMeasurements.Keys, _PartiallySettledMeasurements.Keys );
		}

		private void AcceptCandidate( Context context )
		{
			if( context.CurrentCandidate != null )
			{
				context.PatternMeasurements.Add( context.CurrentCandidate );
				_SettledMeasurements[context.CurrentCandidate.Uuid] = context.CurrentCandidate;
				context.CurrentCandidate = null;
				context.CurrentCandidateValue = null;
			}
		}

		/// <summary>
		/// Requires at least two measurements on each side and compares each side's first step. If
		/// left values are 5, 9 and right values are 5, 8, both give Descending. In time order that
		/// is 9, 5, 8, which keeps alternating, so the sides can be joined.
		/// </summary>
		private bool IsSingleContinuousOscillation()
		{
			if( _LeftPatternContext.PatternMeasurements.Count < 2 || _RightPatternContext.PatternMeasurements.Count < 2 )
			{
				return false;
			}

			if( !_LeftPatternContext.PatternMeasurements[0].TryGetMeasuredValue( _CharacteristicUuid, out var leftFirstValue ) ||
			    !_LeftPatternContext.PatternMeasurements[1].TryGetMeasuredValue( _CharacteristicUuid, out var leftSecondValue ) ||
			    !_RightPatternContext.PatternMeasurements[0].TryGetMeasuredValue( _CharacteristicUuid, out var rightFirstValue ) ||
			    !_RightPatternContext.PatternMeasurements[1].TryGetMeasuredValue( _CharacteristicUuid, out var rightSecondValue ) )
			{
				return false;
			}

			var leftTendency = DetectTendency( leftFirstValue, leftSecondValue );
			var rightTendency = DetectTendency( rightFirstValue, rightSecondValue );

			return leftTendency == rightTendency;
		}

		private List<DataMeasurement> GetCombinedOscillationMeasurements()
		{
			if( _LeftPatternContext.PatternMeasurements.Count == 0 )
			{
				return _RightPatternContext.PatternMeasurements;
			}

			if( _RightPatternContext.PatternMeasurements.Count == 0 )
			{
				return _LeftPatternContext.PatternMeasurements
				                          .AsEnumerable()
				                          .Reverse()
				                          .ToList();
			}

			// We need to reverse the left list to get chronological ordering,
			// then skip the first measurement of the right list because it's the same as the last of the left list.
			return _LeftPatternContext.PatternMeasurements
			                          .AsEnumerable()
			                          .Reverse()
			                          .Concat( _RightPatternContext.PatternMeasurements.Skip( 1 ) )
			                          .ToList();
		}

		/// <summary>
		/// Per-direction scan state; CurrentCandidate is the latest measurement not yet committed
		/// to PatternMeasurements, and its value is cached beside it.
		/// </summary>
		private class Context
		{
			public DataMeasurement? CurrentCandidate { get; set; }

			public List<DataMeasurement> PatternMeasurements { get; } = new List<DataMeasurement>();

			public double? CurrentCandidateValue { get; set; }

			public ValueTendency CurrentTendency { get; set; }
		}
	}
}
