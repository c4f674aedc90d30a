// Stand-in for the platform's tolerance limits configuration (Metrology.Configuration) and its limit kinds (Common.WellKnownToleranceLimits).
using Common;
using Newtonsoft.Json;

namespace Common
{
	/// <summary>The tolerance-limit kinds: which limits of a characteristic count. Their names are in WellKnownToleranceLimits.resx.</summary>
	public enum WellKnownToleranceLimits
	{
		/// <summary>All limits: the tolerance limits and the control limits; the narrowest of each side counts.</summary>
		All,

		/// <summary>The lower and the upper tolerance limit.</summary>
		MinMax,

		/// <summary>The lower tolerance limit only.</summary>
		Min,

		/// <summary>The upper tolerance limit only.</summary>
		Max
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Configuration
{
	/// <summary>
	/// The limits a tolerance-limit kind stands for, named by the characteristic attributes that hold them. A limit is the attribute's value as
	/// it stands (an absolute value, not a deviation). A side counts the narrowest limit the characteristic has of it: a value is below the limits
	/// when it is less than the highest of the lower limits present, above them when it is greater than the lowest of the upper limits present.
	/// A side without keys, or a characteristic without any of them, has no limit there. Limit usage is reckoned from the nominal value.
	/// </summary>
	public class ToleranceLimits
	{
		public ushort NominalKey { get; set; } = ToleranceLimitsConfiguration.NominalValue;
		public ushort[] LowerLimitKeys { get; set; } = new ushort[0];
		public ushort[] UpperLimitKeys { get; set; } = new ushort[0];
	}

	/// <summary>
	/// Which limits bound the red range (outside the tolerance) and the yellow range (outside the control limits), and the limits of each kind.
	/// Stored as a setting in JSON: <c>{"RedRangeLimit":"MinMax","YellowRangeLimit":"All","Min":{"NominalKey":2101,"LowerLimitKeys":[2110],"UpperLimitKeys":[]},…}</c>;
	/// whatever the setting leaves out keeps its default.
	/// </summary>
	public class ToleranceLimitsConfiguration
	{
		internal const ushort NominalValue = 2101, LowerToleranceLimit = 2110, UpperToleranceLimit = 2111, LowerControlLimit = 8012, UpperControlLimit = 8013;

		public WellKnownToleranceLimits RedRangeLimit { get; set; } = WellKnownToleranceLimits.MinMax;

		public WellKnownToleranceLimits YellowRangeLimit { get; set; } = WellKnownToleranceLimits.All;

		[JsonProperty] private ToleranceLimits All { get; } = new ToleranceLimits { LowerLimitKeys = new[] { LowerToleranceLimit, LowerControlLimit }, UpperLimitKeys = new[] { UpperToleranceLimit, UpperControlLimit } };
		[JsonProperty] private ToleranceLimits MinMax { get; } = new ToleranceLimits { LowerLimitKeys = new[] { LowerToleranceLimit }, UpperLimitKeys = new[] { UpperToleranceLimit } };
		[JsonProperty] private ToleranceLimits Min { get; } = new ToleranceLimits { LowerLimitKeys = new[] { LowerToleranceLimit } };
		[JsonProperty] private ToleranceLimits Max { get; } = new ToleranceLimits { UpperLimitKeys = new[] { UpperToleranceLimit } };

		public ToleranceLimits this[WellKnownToleranceLimits kind] => kind switch
		{
			WellKnownToleranceLimits.All => All,
			WellKnownToleranceLimits.MinMax => MinMax,
			WellKnownToleranceLimits.Min => Min,
			_ => Max
		};
	}
}
