/*
 * Keeps the settings of one limit usage evaluation and hands out a new LimitUsageScanStrategy
 * built from them on every Create call. Each strategy keeps its own candidates, pattern lists and
 * settled measurements, so a fresh one per scan keeps scans from sharing state.
 */
using Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.LimitUsage
{
	internal class LimitUsageScanStrategyFactory : IScanStrategyFactory<LimitUsagePattern>
	{
		#region members

		private readonly InspectionPlanBase _Characteristic;
		private readonly WellKnownToleranceLimits _LimitType;
		private readonly int _LimitUsageThreshold;
		private readonly ToleranceLimitsConfiguration _ToleranceLimitsConfiguration;

		#endregion

		#region constructors

		/// <summary>
		/// The tolerance configuration is required and throws when null. The threshold is a
		/// percentage compared against the absolute limit usage times 100, so 80 marks values that
		/// use more than 80 percent of the limit.
		/// </summary>
		internal LimitUsageScanStrategyFactory(InspectionPlanBase characteristic, WellKnownToleranceLimits limitType, int limitUsageThreshold, ToleranceLimitsConfiguration toleranceLimitsConfiguration)
		{
			if (limitUsageThreshold < 0)
			{
				limitUsageThreshold = 0; // negative threshold does not make much sense...better reset it to zero
			}
			_Characteristic = characteristic;
			_LimitType = limitType;
			_LimitUsageThreshold = limitUsageThreshold;
			if (null == toleranceLimitsConfiguration)
			{
				throw new System.ArgumentNullException("toleranceLimitsConfiguration");
			}
			_ToleranceLimitsConfiguration = toleranceLimitsConfiguration;
		}

		#endregion

		#region methods

		#endregion

		#region IScanStrategyFactory<LimitUsagePattern> implementation

		/// <inheritdoc />
		public IScanStrategy<LimitUsagePattern> Create()
		{
			return new LimitUsageScanStrategy(_Characteristic, _LimitType, _LimitUsageThreshold, _ToleranceLimitsConfiguration);
		}

		#endregion
	}
}
