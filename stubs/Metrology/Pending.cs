// TEMPORARY: placeholders until the raw data issue's settings types land; replaced then.
using System;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Common
{
	public enum WellKnownToleranceLimits { All, MinMax, Min, Max }
}

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Configuration
{
	public class ToleranceLimits
	{ }

	public class ToleranceLimitsConfiguration
	{
		public global::Common.WellKnownToleranceLimits RedRangeLimit { get; set; }
		public global::Common.WellKnownToleranceLimits YellowRangeLimit { get; set; }
		public ToleranceLimits this[global::Common.WellKnownToleranceLimits limits] => new ToleranceLimits();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Limits
{
	public class Tolerance
	{ }

	public class LimitProvider
	{
		public LimitProvider(IAttributeValueProvider attributes) { }
		public Tolerance GetLimit(global::Common.WellKnownToleranceLimits limits, ToleranceLimitsConfiguration configuration) => throw new NotSupportedException();
	}

	public class LimitUsageProvider
	{
		public LimitUsageProvider(IAttributeValueProvider attributes, ToleranceLimitsConfiguration configuration) { }
		public double? GetLimitUsage(double value, Tolerance limit) => throw new NotSupportedException();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Metrology.ValueStatus
{
	public enum MeasuredValueStatus { InsideTheTolerance, OutsideTheControlLimit, OutsideTheTolerance }

	public interface IValueStatusProvider
	{
		MeasuredValueStatus GetStatus(double value);
	}

	public class ValueStatusProvider : IValueStatusProvider
	{
		public ValueStatusProvider(IAttributeValueProvider attributes, ICatalogEntryValueProvider catalogs, ToleranceLimitsConfiguration configuration) { }
		public MeasuredValueStatus GetStatus(double value) => throw new NotSupportedException();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.RawDataService
{
	public interface IRawDataServiceFactory
	{
		global::RawDataService.Rest.IInternalRawDataServiceRestClient Create(string userName);
	}
}
