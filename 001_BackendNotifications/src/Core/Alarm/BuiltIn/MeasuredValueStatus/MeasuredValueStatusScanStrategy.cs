/*
 * Scans measurements outward from one starting measurement, in both time directions, and collects
 * the run of consecutive measurements whose value status is notable under the chosen policy. Each
 * direction keeps its own Context, holding the pending candidate and the accepted measurements. A
 * candidate is accepted into the pattern only once the next notable value arrives or CreateResult
 * flushes it. Every measurement looked at is recorded as settled. CreateResult joins the two runs
 * into one chronological pattern and reports the settled UUIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.MeasuredValueStatus
{
	internal class MeasuredValueStatusScanStrategy : IScanStrategy<MeasuredValueStatusPattern>
	{
		private readonly ToleranceLimitsConfiguration _ToleranceLimitsConfiguration;
		private readonly CatalogCollection _Catalogs;
		private readonly Context _LeftPatternContext;
		private readonly Context _RightPatternContext;
		private readonly InspectionPlanBase _Characteristic;
		/// <summary>
		/// Set by EvaluateFirstMeasurement whenever a direction has no candidate. It is used for
		/// time comparisons, so measurements with the same time as the start are exempt from the
		/// direction check and are not added twice.
		/// </summary>
		private DataMeasurement? _InitialMeasurement;

		/// <summary>
		/// Keyed by UUID, so a measurement reached from both directions is recorded once.
		/// </summary>
		private readonly Dictionary<Guid, DataMeasurement> _SettledMeasurements = new Dictionary<Guid, DataMeasurement>();

		/// <summary>
		/// Both contexts get the same policy, and the Context constructor throws for any policy
		/// other than the yellow or red range.
		/// </summary>
		public MeasuredValueStatusScanStrategy(InspectionPlanBase characteristic, AlarmService.NotableValuePolicy notableValuePolicy, ToleranceLimitsConfiguration toleranceLimitsConfiguration, CatalogCollection catalogs)
		{
			_ToleranceLimitsConfiguration = toleranceLimitsConfiguration ?? throw new ArgumentNullException(nameof(toleranceLimitsConfiguration));
			_Catalogs = catalogs ?? throw new ArgumentNullException(nameof(catalogs));
			_Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));

			_LeftPatternContext = new Context(notableValuePolicy);
			_RightPatternContext = new Context(notableValuePolicy);
		}

		/// <summary>
		/// Builds the providers anew on each call and asks ValueStatusProvider for the status of
		/// the single value, judged against the context's policy.
		/// </summary>
		private bool IsNotableValueStatus(double measuredValue, Context context)
		{
			var attributeValueProvider = new AttributeValueProvider(_Characteristic, null, null);
			var catalogEntryValueProvider = new CatalogEntryValueProvider(_Catalogs);
			return new ValueStatusProvider(attributeValueProvider, catalogEntryValueProvider, _ToleranceLimitsConfiguration).GetStatus(measuredValue).IsNotable(context.NotableValuePolicy);
		}

		/// <summary>
		/// A measurement with no value for this characteristic is settled but does not end the run:
		/// it gives true while a candidate is pending and false otherwise.
		/// </summary>
		private bool EvaluateMeasurementWithoutValue(DataMeasurement nextMeasurement, Context context)
		{
			_SettledMeasurements[nextMeasurement.Uuid] = nextMeasurement;
			return context.CurrentCandidate is not null;
		}

		/// <summary>
		/// A measurement with no time is settled and always gives false.
		/// </summary>
		private bool EvaluateMeasurementWithoutTime(DataMeasurement nextMeasurement)
		{
			_SettledMeasurements[nextMeasurement.Uuid] = nextMeasurement;
			return false;
		}

		/// <summary>
		/// Any direction other than Left maps to the right context.
		/// </summary>
		private Context GetContext(ScanDirection direction)
		{
			if (direction != ScanDirection.Left)
				return _RightPatternContext;
			return _LeftPatternContext;
		}

		/// <summary>
		/// The first valued measurement in a direction always gives true, even when it is not
		/// notable, and becomes that direction's pending candidate.
		/// </summary>
		private bool EvaluateFirstMeasurement(DataMeasurement measurement, double measuredValue, Context context)
		{
			context.CurrentCandidate = measurement;
			context.IsCurrentCandidateNotable = IsNotableValueStatus(measuredValue, context);

			_InitialMeasurement = measurement;
			_SettledMeasurements[measurement.Uuid] = measurement;
			return true;
		}

		/// <summary>
		/// Example: left scan A, B, C with A and B notable and C not. At B, A is accepted and B
		/// becomes the candidate. At C, B is accepted, C is settled and the candidate is cleared,
		/// which gives false. If the pending candidate was not notable, the new measurement is
		/// neither accepted nor settled.
		/// </summary>
		private bool EvaluatePatternMeasurement(DataMeasurement measurement, double measuredValue, Context context, ScanDirection direction)
		{
			if (context.IsCurrentCandidateNotable)
			{
				AcceptCandidateMeasurement(context, direction);
				_SettledMeasurements[measurement.Uuid] = measurement;

				if (IsNotableValueStatus(measuredValue, context))
				{
					context.CurrentCandidate = measurement;
					context.IsCurrentCandidateNotable = true;
					return true;
				}
			}

			context.CurrentCandidate = null;
			context.IsCurrentCandidateNotable = false;
			return false;
		}

		/// <summary>
		/// Measurements at the starting time pass unchecked; otherwise a right scan may not go back
		/// in time and a left scan may not go forward, and a violation throws.
		/// </summary>
		private void ValidateMeasurementDate(DataMeasurement measurement, ScanDirection direction, Context context)
		{
			if (context.CurrentCandidate is null)
				return;
			if (DataMeasurementUtils.HaveEqualTime(_InitialMeasurement, measurement))
				return;
			if (direction == ScanDirection.Right && DataMeasurementUtils.HasLaterTime(context.CurrentCandidate, measurement))
				throw new InvalidOperationException("Cannot add measurement with earlier date to a pattern running to the right.");
			if (direction == ScanDirection.Left && DataMeasurementUtils.HasLaterTime(measurement, context.CurrentCandidate))
				throw new InvalidOperationException("Cannot add measurement with later date to a pattern running to the left.");
		}

		private void AcceptCandidateMeasurement(Context context, ScanDirection direction)
		{
			if (context.CurrentCandidate is null)
				return;
			if (!context.IsCurrentCandidateNotable)
				return;

			// For right pattern, the initial measurement is already added with the left patterns candidate.
			if (direction != ScanDirection.Left && DataMeasurementUtils.HaveEqualTime(_InitialMeasurement, context.CurrentCandidate))
				return;

			context.PatternMeasurements.Add(context.CurrentCandidate);
		}

		/// <summary>
		/// The left run is stored in scan order from the start backwards, so it is reversed first.
		/// Example: left [A, L1, L2] and right [R1, R2] give [L2, L1, A, R1, R2]. If the left run
		/// is empty, the right context's own list is returned.
		/// </summary>
		private List<DataMeasurement> GetCombinedMeasuredValueStatusMeasurements()
		{
			if (_LeftPatternContext.PatternMeasurements.Count == 0)
				return _RightPatternContext.PatternMeasurements;

			if (_RightPatternContext.PatternMeasurements.Count == 0)
				return _LeftPatternContext.PatternMeasurements.AsEnumerable().Reverse().ToList();

			return _LeftPatternContext.PatternMeasurements.AsEnumerable().Reverse()
				.Concat(_RightPatternContext.PatternMeasurements)
				.ToList();
		}

		/// <summary>
		/// The order of the checks matters: a missing time is handled before value lookup, and the
		/// date check runs only once a candidate exists.
		/// </summary>
		public bool EvaluateMeasurement(DataMeasurement nextMeasurement, ScanDirection direction)
		{
			var context = GetContext(direction);

			if (nextMeasurement.Time is null)
				return EvaluateMeasurementWithoutTime(nextMeasurement);

			if (!DataMeasurementUtils.TryGetMeasuredValue(nextMeasurement, _Characteristic.Uuid, out var measuredValue))
				return EvaluateMeasurementWithoutValue(nextMeasurement, context);

			if (context.CurrentCandidate is null)
				return EvaluateFirstMeasurement(nextMeasurement, measuredValue, context);

			ValidateMeasurementDate(nextMeasurement, direction, context);
			return EvaluatePatternMeasurement(nextMeasurement, measuredValue, context, direction);
		}

		/// <summary>
		/// Flushes each side's pending notable candidate before combining. A single pattern is
		/// always returned, even with an empty measurement list, together with an empty third UUID
		/// array.
		/// </summary>
		public PatternScanResult<MeasuredValueStatusPattern> CreateResult()
		{
			AcceptCandidateMeasurement(_LeftPatternContext, ScanDirection.Left);
			AcceptCandidateMeasurement(_RightPatternContext, ScanDirection.Right);

			var patterns = new List<MeasuredValueStatusPattern>();
			var combinedMeasurements = GetCombinedMeasuredValueStatusMeasurements();
			patterns.Add(new MeasuredValueStatusPattern(combinedMeasurements));

			return new PatternScanResult<MeasuredValueStatusPattern>(patterns, _SettledMeasurements.Keys, new Guid[0]);
		}

		/// <summary>
		/// Per-direction scan state. CurrentCandidate is the last notable-or-first measurement not
		/// yet accepted, and PatternMeasurements holds those already accepted, in scan order.
		/// </summary>
		private class Context
		{
			public AlarmService.NotableValuePolicy NotableValuePolicy { get; }
			public List<DataMeasurement> PatternMeasurements { get; } = new List<DataMeasurement>();
			public DataMeasurement? CurrentCandidate { get; set; }
			public bool IsCurrentCandidateNotable { get; set; }

			internal Context(AlarmService.NotableValuePolicy policy)
			{
				if (policy != AlarmService.NotableValuePolicy.AgainstYellowRange && policy != AlarmService.NotableValuePolicy.AgainstRedRange)
					throw new InvalidOperationException($"Unsupported notable value policy: {policy}");

				NotableValuePolicy = policy;
			}
		}
	}
}
