/*
 * Finds rising or falling runs of one characteristic's measured values by scanning out from a
 * starting point in both directions. Each EvaluateMeasurement call feeds one measurement for one
 * direction into that direction's Context, which holds a pending candidate, the run so far and its
 * tendency. Measurement ids are recorded as settled or partially settled along the way.
 * CreateResult comes last: it flushes both candidates, then joins the two runs into one trend when
 * they line up, or reports them separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Trend
{
	internal class TrendScanStrategy : IScanStrategy<TrendPattern>
	{
		/// <summary>
		/// Per-direction state. The left context receives measurements going back in time, so its
		/// run and tendency are stored in reverse and get flipped in CreateResult.
		/// </summary>
		private class Context
		{
			public ValueTendency TrendTendency { get; set; }

			public int MeasurementGap { get; set; }

			public DataMeasurement? CurrentCandidate { get; set; }

			public double? CurrentCandidateValue { get; set; }

			public List<DataMeasurement> PatternMeasurements { get; } = new List<DataMeasurement>();
		}

		private readonly Guid _CharacteristicUuid;

		private readonly Context _LeftPatternContext = new Context();

		private readonly Context _RightPatternContext = new Context();

		/// <summary>
		/// Ids reported as handled by this scan; keying by Uuid stores a measurement seen twice
		/// only once.
		/// </summary>
		private readonly Dictionary<Guid, DataMeasurement> _SettledMeasurements = new Dictionary<Guid, DataMeasurement>();

		/// <summary>
		/// Holds the last member of a run that was ended by a value against its tendency; that
		/// measurement is also in the run's pattern list.
		/// </summary>
		private readonly Dictionary<Guid, DataMeasurement> _PartiallySettledMeasurements = new Dictionary<Guid, DataMeasurement>();

		public TrendScanStrategy( Guid characteristicUuid )
		{
			_CharacteristicUuid = characteristicUuid;
		}

		/// <summary>
		/// Equal values would count as Ascending here, but EvaluateMeasurement drops near-equal
		/// values before this is reached.
		/// </summary>
		private static ValueTendency DetectTendency( double currentMeasuredValue, double boundaryValue )
		{
			return currentMeasuredValue < boundaryValue ? ValueTendency.Descending : ValueTendency.Ascending;
		}

		/// <summary>
		/// Moves a pending candidate into the run and marks it settled; with no candidate nothing
		/// happens, so a second call changes nothing.
		/// </summary>
		private void AcceptCandidate( Context context )
		{
			if( context.CurrentCandidate is not null )
			{
				context.PatternMeasurements.Add( context.CurrentCandidate );

				_SettledMeasurements[ context.CurrentCandidate.Uuid ] = context.CurrentCandidate;

				context.CurrentCandidate = null;
				context.CurrentCandidateValue = null;
			}
		}

		/// <summary>
		/// Left runs are stored backwards in time, so opposite tendencies mean one trend: going
		/// back 5, 4, 3 (Descending) and forward 5, 6, 7 (Ascending) read in time order as 3 to 7
		/// rising. A run on only one side is a single trend too; two empty runs are not.
		/// </summary>
		private bool IsSingleContinuousTrend()
		{
			if( _LeftPatternContext.PatternMeasurements.Count > 0 && _RightPatternContext.PatternMeasurements.Count > 0 )
			{
				return _LeftPatternContext.TrendTendency != _RightPatternContext.TrendTendency;
			}
			else if( _LeftPatternContext.PatternMeasurements.Count > 0 && _RightPatternContext.PatternMeasurements.Count == 0 )
			{
				return true;
			}
			else if( _LeftPatternContext.PatternMeasurements.Count == 0 && _RightPatternContext.PatternMeasurements.Count > 0 )
			{
				return true;
			}

			return false;
		}

		private List<DataMeasurement> GetCombinedTrendMeasurements()
		{
			if( _LeftPatternContext.PatternMeasurements.Count == 0 )
			{
				return _RightPatternContext.PatternMeasurements;
			}

			if( _RightPatternContext.PatternMeasurements.Count == 0 )
			{
				return _LeftPatternContext.PatternMeasurements.AsEnumerable().Reverse().ToList();
			}

			// We skip the first element of the right pattern, since it is already contained in the left pattern.
			return _LeftPatternContext.PatternMeasurements.AsEnumerable().Reverse().Concat( _RightPatternContext.PatternMeasurements.Skip( 1 ) ).ToList();
		}

		/// <summary>
		/// Right's tendency is already in time order; left's must be flipped, and it is used only
		/// when right has no tendency.
		/// </summary>
		private ValueTendency GetCombinedTrendTendency()
		{
			if( _RightPatternContext.TrendTendency != ValueTendency.None )
			{
				return _RightPatternContext.TrendTendency;
			}

			return ReverseTendency( _LeftPatternContext.TrendTendency );
		}

		private static ValueTendency ReverseTendency( ValueTendency tendency )
		{
			if( tendency == ValueTendency.Ascending ) return ValueTendency.Descending;

			if( tendency == ValueTendency.Descending ) return ValueTendency.Ascending;

			return ValueTendency.None;
		}

		/// <summary>
		/// Two measurements with the same time end this direction: both are settled, and the
		/// pending candidate is dropped without joining the run.
		/// </summary>
		private bool EvaluateEqualTimeMeasurement( DataMeasurement measurement, Context context )
		{
			_SettledMeasurements[ context.CurrentCandidate.Uuid ] = context.CurrentCandidate;

			context.CurrentCandidate = null;
			context.CurrentCandidateValue = null;

			_SettledMeasurements[ measurement.Uuid ] = measurement;

			return false;
		}

		private static bool EvaluateFirstMeasurement( DataMeasurement measurement, double measuredValue, Context context )
		{
			context.CurrentCandidate = measurement;
			context.CurrentCandidateValue = measuredValue;

			return true;
		}

		/// <summary>
		/// Valueless measurements are settled and bridged as a gap while a candidate is pending;
		/// once MeasurementGap reaches TrendAlarmRuleDefinitionFacts.MaxMeasuredValueGap, the next
		/// one ends the direction.
		/// </summary>
		private bool EvaluateMeasurementWithoutValue( DataMeasurement nextMeasurement, Context context )
		{
			_SettledMeasurements[ nextMeasurement.Uuid ] = nextMeasurement;

			if( context.CurrentCandidate is null )
			{
				return false;
			}

			if( context.MeasurementGap >= TrendAlarmRuleDefinitionFacts.MaxMeasuredValueGap )
			{
				return false;
			}

			context.MeasurementGap++;

			return true;
		}

		private bool EvaluateMeasurementWithoutTime( DataMeasurement nextMeasurement )
		{
			// A measurement without a time is settled and ends the direction before its value is
			// looked at.
			_SettledMeasurements[ nextMeasurement.Uuid ] = nextMeasurement;

			return false;
		}

		private Context GetContext( ScanDirection direction )
		{
			return direction == ScanDirection.Right ? _RightPatternContext : _LeftPatternContext;
		}

		private bool EvaluatePatternMeasurement( DataMeasurement measurement, double measuredValue, Context context )
		{
			if( context.TrendTendency == ValueTendency.None )
			{
				// The first step away from the initial candidate fixes the tendency for the rest
				// of the run.
				context.TrendTendency = DetectTendency( measuredValue, context.CurrentCandidateValue.Value );
			}

			// Keep on trend.
			if( context.TrendTendency == ValueTendency.Ascending && measuredValue > context.CurrentCandidateValue || context.TrendTendency == ValueTendency.Descending && measuredValue < context.CurrentCandidateValue )
			{
				context.PatternMeasurements.Add( context.CurrentCandidate! );
				_SettledMeasurements[ context.CurrentCandidate!.Uuid ] = context.CurrentCandidate;

				context.CurrentCandidate = measurement;
				context.CurrentCandidateValue = measuredValue;

				return true;
			}

			// Trend is broken.
			context.PatternMeasurements.Add( context.CurrentCandidate! );
			// The candidate closes the run but is only partially settled; the measurement that
			// broke the trend is neither added nor settled here.
			_PartiallySettledMeasurements[ context.CurrentCandidate!.Uuid ] = context.CurrentCandidate;

			context.CurrentCandidate = null;
			context.CurrentCandidateValue = null;

			return false;
		}

		private static void ValidateMeasurementDate( DataMeasurement measurement, ScanDirection direction, Context context )
		{
			// Measurements must arrive in the scan's time order relative to the candidate; equal
			// times never get here because they were handled just before.
			if( direction == ScanDirection.Right && context.CurrentCandidate.HasLaterTime( measurement ) )
			{
				throw new InvalidOperationException( "Cannot add measurement with earlier date to a trend running to the right." );
			}

			if( direction == ScanDirection.Left && measurement.HasLaterTime( context.CurrentCandidate ) )
			{
				throw new InvalidOperationException( "Cannot add measurement with later date to a trend running to the left." );
			}
		}

		public bool EvaluateMeasurement( DataMeasurement nextMeasurement, ScanDirection direction )
		{
			if( nextMeasurement is null ) throw new ArgumentNullException( nameof( nextMeasurement ) );

			var context = GetContext( direction );

			if( !nextMeasurement.Time.HasValue )
			{
				return EvaluateMeasurementWithoutTime( nextMeasurement );
			}

			if( !nextMeasurement.TryGetMeasuredValue( _CharacteristicUuid, out var measuredValue ) )
			{
				return EvaluateMeasurementWithoutValue( nextMeasurement, context );
			}

			// Any measurement that carries a value closes a valueless gap, even if it is then
			// ignored as a repeat.
			context.MeasurementGap = 0;

			// First measurement.
			if( context.CurrentCandidate == null )
			{
				return EvaluateFirstMeasurement( nextMeasurement, measuredValue, context );
			}

			// Measurement with equal time.
			if( context.CurrentCandidate.HaveEqualTime( nextMeasurement ) )
			{
				return EvaluateEqualTimeMeasurement( nextMeasurement, context );
			}

			ValidateMeasurementDate( nextMeasurement, direction, context );

			// Ignore repeating measurements
			if( measuredValue.IsEqualTo( context.CurrentCandidateValue.Value, 1e-12 ) )
			{
				// A repeat within 1e-12 keeps the candidate but ends the direction without
				// settling the measurement.
				return false;
			}

			return EvaluatePatternMeasurement( nextMeasurement, measuredValue, context );
		}

		public PatternScanResult<TrendPattern> CreateResult()
		{
			// Pending candidates are flushed first, so the last measurement of each run is
			// counted.
			AcceptCandidate( _LeftPatternContext );
			AcceptCandidate( _RightPatternContext );

			var patterns = new List<TrendPattern>();

			if( IsSingleContinuousTrend() )
			{
				var combinedTendency = GetCombinedTrendTendency();
				var combinedMeasurements = GetCombinedTrendMeasurements();
				patterns.Add( new TrendPattern( combinedTendency, combinedMeasurements ) );
			}
			else
			{
				// Reached when both runs share a tendency, which in time order is a peak or a
				// valley at the start (left reversed rises, right falls, or the other way round),
				// or when both runs are empty.
				if( _RightPatternContext.PatternMeasurements.Count > 0 )
				{
					patterns.Add( new TrendPattern( _RightPatternContext.TrendTendency, _RightPatternContext.PatternMeasurements ) );
				}

				if( _LeftPatternContext.PatternMeasurements.Count > 0 )
				{
					patterns.Add( new TrendPattern( ReverseTendency( _LeftPatternContext.TrendTendency ), _LeftPatternContext.PatternMeasurements.AsEnumerable().Reverse().ToList() ) );
				}
			}

			return new PatternScanResult<TrendPattern>( patterns, _SettledMeasurements.Keys, _PartiallySettledMeasurements.Keys );
		}
	}
}
