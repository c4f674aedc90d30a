// Stand-in for the metrology library's limit, limit usage and value status providers: they compute from the characteristic's limit
// attributes as the tolerance limits configuration names them (see ToleranceLimits.cs).
using System;
using System.Globalization;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Limits
{
	/// <summary>The limits of a characteristic: either side may be missing; the nominal value is the middle of both limits where none is given.</summary>
	public class Tolerance
	{
		public Tolerance(double? lower, double? upper, double? nominal)
		{
			Lower = lower;
			Upper = upper;
			Nominal = nominal ?? (lower + upper) / 2;
		}

		public double? Lower { get; }
		public double? Upper { get; }
		public double? Nominal { get; }

		public bool IsOutside(double value) => value < Lower || value > Upper;
	}

	public class LimitProvider
	{
		private readonly IAttributeValueProvider _Attributes;

		public LimitProvider(IAttributeValueProvider attributes)
		{
			_Attributes = attributes ?? throw new ArgumentNullException(nameof(attributes));
		}

		private double? Value(ushort key)
		{
			var value = _Attributes.GetAttributeValue(key);
			return value != null && double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : (double?)null;
		}

		/// <summary>On each side the narrowest limit present counts.</summary>
		public Tolerance GetLimit(WellKnownToleranceLimits limits, ToleranceLimitsConfiguration configuration)
		{
			var keys = configuration[limits];
			var lower = keys.LowerLimitKeys.Select(Value).Where(v => v.HasValue).DefaultIfEmpty().Max();
			var upper = keys.UpperLimitKeys.Select(Value).Where(v => v.HasValue).DefaultIfEmpty().Min();
			return new Tolerance(lower, upper, Value(keys.NominalKey));
		}
	}

	public class LimitUsageProvider
	{
		public LimitUsageProvider(IAttributeValueProvider attributes, ToleranceLimitsConfiguration configuration)
		{ }

		/// <summary>
		/// The share of the way from the nominal value to the limit on the value's side: 1 at an upper limit, -1 at a lower limit, 0 where that
		/// side has no limit; null without a nominal value or any limit.
		/// </summary>
		public double? GetLimitUsage(double value, Tolerance limit)
		{
			if (limit?.Nominal == null || limit.Lower == null && limit.Upper == null)
				return null;
			var nominal = limit.Nominal.Value;
			var bound = value >= nominal ? limit.Upper : limit.Lower;
			if (bound == null)
				return 0;
			return bound.Value == nominal ? (value == nominal ? 0 : Math.Sign(value - nominal) * double.PositiveInfinity) : (value - nominal) / Math.Abs(bound.Value - nominal);
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus
{
	public enum MeasuredValueStatus
	{
		InsideTheLimits,
		OutsideTheControlLimit,
		OutsideTheTolerance
	}

	public interface IValueStatusProvider
	{
		MeasuredValueStatus GetStatus(double value);
	}

	/// <summary>A value outside the red range's limits is outside the tolerance; else outside the yellow range's limits, outside the control limit.</summary>
	public class ValueStatusProvider : IValueStatusProvider
	{
		private readonly LimitProvider _LimitProvider;
		private readonly ToleranceLimitsConfiguration _Configuration;

		public ValueStatusProvider(IAttributeValueProvider attributes, ICatalogEntryValueProvider catalogEntries, ToleranceLimitsConfiguration configuration)
		{
			_LimitProvider = new LimitProvider(attributes);
			_Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		}

		public MeasuredValueStatus GetStatus(double value)
		{
			if (_LimitProvider.GetLimit(_Configuration.RedRangeLimit, _Configuration).IsOutside(value))
				return MeasuredValueStatus.OutsideTheTolerance;
			return _LimitProvider.GetLimit(_Configuration.YellowRangeLimit, _Configuration).IsOutside(value) ? MeasuredValueStatus.OutsideTheControlLimit : MeasuredValueStatus.InsideTheLimits;
		}
	}
}
