using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.LimitUsage
{
	/// <summary>
	/// Scans outward from one starting measurement, separately to the left (earlier) and right
	/// (later). The result is the unbroken run of notable values around that start, in time order.
	/// Measurements without time or value are settled but never join the run.
	/// </summary>
	class LimitUsageScanStrategy : IScanStrategy<LimitUsagePattern>
	{
		#region nested types

		class Context
		{
			#region constructors

			internal Context(WellKnownToleranceLimits limit, int maxLimitUsage)
			{
				Limit = limit;
				MaxLimitUsage = maxLimitUsage;
			}

			#endregion

			#region methods

			#endregion

			#region properties

			public DataMeasurement? CurrentCandidate { get; set; }

			public bool IsCurrentCandidateNotable { get; set; }

			public List<DataMeasurement> PatternMeasurements { get; } = new List<DataMeasurement>();

			public WellKnownToleranceLimits Limit { get; }

			public int MaxLimitUsage { get; }

			#endregion
		}

		#endregion

		#region members

		private readonly InspectionPlanBase _Characteristic;
		private readonly ToleranceLimitsConfiguration _ToleranceLimitsConfiguration;
		private readonly Dictionary<Guid, DataMeasurement> _SettledMeasurements = new Dictionary<Guid, DataMeasurement>();
		private readonly Context _LeftPatternContext;
		private readonly Context _RightPatternContext;
		private DataMeasurement? _InitialMeasurement;

		#endregion

		#region constructors

		public LimitUsageScanStrategy(InspectionPlanBase characteristic, WellKnownToleranceLimits limitType, int limitUsageThreshold, ToleranceLimitsConfiguration toleranceLimitsConfiguration)
		{
			// Zero means any non-zero usage counts as notable.
			if (limitUsageThreshold < 0)
			{
				limitUsageThreshold = 0; // negative threshold does not make much sense...better reset it to zero
			}
			_Characteristic = characteristic;
			if (null == toleranceLimitsConfiguration)
			{
				throw new ArgumentNullException("toleranceLimitsConfiguration");
			}
			_ToleranceLimitsConfiguration = toleranceLimitsConfiguration;
			// Each direction keeps its own candidate and collected list, so scanning one side
			// never changes the other's state.
			_LeftPatternContext = new Context(limitType, limitUsageThreshold);
			_RightPatternContext = new Context(limitType, limitUsageThreshold);
		}

		#endregion

		#region methods

		private bool IsNotableValue(double measuredValue, Context context)
		{
			// IMPORTANT: Only return true here, if the result is an explicit value above threshold!
			AttributeValueProvider attributeValueProvider = new AttributeValueProvider(_Characteristic, null, null);

			LimitProvider limitProvider = new LimitProvider(attributeValueProvider);
			// Limit providers are rebuilt per value; the characteristic's attributes are read each
			// time.
			Tolerance limit = limitProvider.GetLimit(context.Limit, _ToleranceLimitsConfiguration);

			LimitUsageProvider limitUsageProvider = new LimitUsageProvider(attributeValueProvider, _ToleranceLimitsConfiguration);
			var limitUsage = limitUsageProvider.GetLimitUsage(measuredValue, limit);
			// Usage is a fraction of the limit, so 0.85 becomes 85 and -0.9 becomes 90. With
			// MaxLimitUsage 80 both are notable, while exactly 0.8 is not. A null usage is never
			// notable.
			return limitUsage != null && Math.Abs(limitUsage.Value) * 100 > context.MaxLimitUsage;
		}

		// measurements without a relevant value neither create a new pattern nor terminate existing patterns
		// these measurements (e.g. deactivated by filters, no relevant result for this evaluation) may however be part of the pattern, too
		private bool EvaluateMeasurementWithoutValue(DataMeasurement nextMeasurement, Context context)
		{
			// Settled even when outside the pattern. Returning true only while a candidate is open
			// lets the scan step over such gaps without ending the run.
			_SettledMeasurements[nextMeasurement.Uuid] = nextMeasurement;
			if (context.CurrentCandidate == null)
			{
				return false;
			}
			return true;
		}

		// measurements without time cannot participate in valid patterns; they are settled but do not continue the scan
		private bool EvaluateMeasurementWithoutTime(DataMeasurement nextMeasurement)
		{
			_SettledMeasurements[nextMeasurement.Uuid] = nextMeasurement;
			return false;
		}

		private Context GetContext(ScanDirection direction)
		{
			switch (direction)
			{
				case ScanDirection.Left:
					return _LeftPatternContext;
				default:
					return _RightPatternContext;
			}
		}

		/// <summary>
		/// The first measurement with a value becomes the candidate even if not notable. Returning
		/// true lets one more measurement be read, and that one ends the scan. _InitialMeasurement
		/// is overwritten by whichever direction reaches this first.
		/// </summary>
		private bool EvaluateFirstMeasurement(DataMeasurement measurement, double measuredValue, Context context)
		{
			context.CurrentCandidate = measurement;
			context.IsCurrentCandidateNotable = IsNotableValue(measuredValue, context);
			_InitialMeasurement = measurement;
			_SettledMeasurements[measurement.Uuid] = measurement;
			return true;
		}

		/// <summary>
		/// A notable candidate joins the pattern only when the next valued measurement arrives. A
		/// new measurement is settled only if the candidate before it was notable.
		/// </summary>
		private bool EvaluatePatternMeasurement(DataMeasurement measurement, double measuredValue, Context context, ScanDirection direction)
		{
			if (context.IsCurrentCandidateNotable)
			{
				// construct pattern regardless of current measurement since candidate does not occur forever. Ensure that start / stop of pattern is notable value.
				AcceptCandidateMeasurement(context, direction);

				// mark that current measurement goes through a pattern
				_SettledMeasurements[measurement.Uuid] = measurement;

				if (IsNotableValue(measuredValue, context))
				{
					// reject everything before this measurement and re-start evaluation from here
					context.CurrentCandidate = measurement;
					context.IsCurrentCandidateNotable = true;
					return true;
				}
			}

			// the pattern ends here: drop the candidate and stop evaluating in this direction
			context.CurrentCandidate = null;
			context.IsCurrentCandidateNotable = false;
			return false;
		}

		private void ValidateMeasurementDate(DataMeasurement measurement, ScanDirection direction, Context context)
		{
			// without a candidate there is nothing to compare against
			if (context.CurrentCandidate == null)
			{
				return;
			}

			// do not throw exceptions when measurements come in with same timestamp
			if (DataMeasurementUtils.HaveEqualTime(_InitialMeasurement!, measurement))
			{
				return;
			}

			// Right-hand scans must not go back in time and left-hand scans must not go forward. A
			// violation throws instead of building a mis-ordered pattern.
			if (direction == ScanDirection.Right && DataMeasurementUtils.HasLaterTime(context.CurrentCandidate, measurement))
			{
				throw new InvalidOperationException("Cannot add measurement with earlier date to a pattern running to the right.");
			}
			if (direction == ScanDirection.Left && DataMeasurementUtils.HasLaterTime(measurement, context.CurrentCandidate))
			{
				throw new InvalidOperationException("Cannot add measurement with later date to a pattern running to the left.");
			}
		}

		private void AcceptCandidateMeasurement(Context context, ScanDirection direction)
		{
			if (context.CurrentCandidate != null)
			{
				if (context.IsCurrentCandidateNotable)
				{
					// this filters the double measurement occurring when pattern candidates are accepted at two different times
					if (direction == ScanDirection.Left || !DataMeasurementUtils.HaveEqualTime(_InitialMeasurement!, context.CurrentCandidate))
					{
						context.PatternMeasurements.Add(context.CurrentCandidate);
					}
				}
			}
		}

		/// <summary>
		/// The left list was filled moving backwards in time, so it is reversed before the right
		/// list is appended. With the left side empty, the right context's own list is returned,
		/// not a copy.
		/// </summary>
		private List<DataMeasurement> GetCombinedLimitUsageMeasurements()
		{
			if (_LeftPatternContext.PatternMeasurements.Count == 0)
			{
				return _RightPatternContext.PatternMeasurements;
			}
			if (_RightPatternContext.PatternMeasurements.Count == 0)
			{
				return _LeftPatternContext.PatternMeasurements.AsEnumerable().Reverse().ToList();
			}
			return _LeftPatternContext.PatternMeasurements.AsEnumerable().Reverse().Concat(_RightPatternContext.PatternMeasurements).ToList();
		}

		#endregion

		#region IScanStrategy implementation

		public bool EvaluateMeasurement(DataMeasurement nextMeasurement, ScanDirection direction)
		{
			Context context = GetContext(direction);

			// validate measurement has at least a date
			if (nextMeasurement.Time == null)
			{
				return EvaluateMeasurementWithoutTime(nextMeasurement);
			}

			if (!DataMeasurementUtils.TryGetMeasuredValue(nextMeasurement, _Characteristic.Uuid, out double measuredValue))
			{
				return EvaluateMeasurementWithoutValue(nextMeasurement, context);
			}

			if (context.CurrentCandidate == null)
			{
				return EvaluateFirstMeasurement(nextMeasurement, measuredValue, context);
			}

			ValidateMeasurementDate(nextMeasurement, direction, context);
			return EvaluatePatternMeasurement(nextMeasurement, measuredValue, context, direction);
		}

		/// <summary>
		/// Commits the candidate each side still holds, e.g. the last notable value before the
		/// measurements ran out. Exactly one pattern is always returned, possibly empty, which the
		/// notification builder turns into null.
		/// </summary>
		public PatternScanResult<LimitUsagePattern> CreateResult()
		{
			// ensure that left and right candidate termination evaluations are properly handled
			AcceptCandidateMeasurement(_LeftPatternContext, ScanDirection.Left);
			AcceptCandidateMeasurement(_RightPatternContext, ScanDirection.Right);

			List<LimitUsagePattern> patterns = new List<LimitUsagePattern>();
			List<DataMeasurement> measurements = GetCombinedLimitUsageMeasurements();
			patterns.Add(new LimitUsagePattern(measurements));
			return new PatternScanResult<LimitUsagePattern>(patterns, _SettledMeasurements.Keys, new Guid[0]);
		}

		#endregion
	}
}
