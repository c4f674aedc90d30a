/*
 * Holds a characteristic, a notable value policy, the tolerance limit settings and the catalogs,
 * so the pattern scanner can get a fresh MeasuredValueStatusScanStrategy from each Create call.
 * Nulls are rejected here, except for the policy.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.MeasuredValueStatus
{
	internal class MeasuredValueStatusScanStrategyFactory : IScanStrategyFactory<MeasuredValueStatusPattern>
	{
		private readonly InspectionPlanBase _Characteristic;
		private readonly AlarmService.NotableValuePolicy _NotableValuePolicy;
		private readonly ToleranceLimitsConfiguration _ToleranceLimitsConfiguration;
		private readonly CatalogCollection _Catalogs;

		/// <summary>
		/// The policy is not checked here. An unsupported value makes the strategy's Context
		/// constructor throw, so the error appears at Create and not at construction.
		/// </summary>
		internal MeasuredValueStatusScanStrategyFactory(InspectionPlanBase characteristic, AlarmService.NotableValuePolicy notableValuePolicy, ToleranceLimitsConfiguration toleranceLimitsConfiguration, CatalogCollection catalogs)
		{
			_Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
			_NotableValuePolicy = notableValuePolicy;
			_ToleranceLimitsConfiguration = toleranceLimitsConfiguration ?? throw new ArgumentNullException(nameof(toleranceLimitsConfiguration));
			_Catalogs = catalogs ?? throw new ArgumentNullException(nameof(catalogs));
		}

		/// <summary>
		/// Each call returns a new strategy with its own contexts and settled set, so scans never
		/// share pending state, though all of them share the same configuration and catalog
		/// references.
		/// </summary>
		public IScanStrategy<MeasuredValueStatusPattern> Create()
		{
			return new MeasuredValueStatusScanStrategy(
				_Characteristic,
				_NotableValuePolicy,
				_ToleranceLimitsConfiguration,
				_Catalogs);
		}
	}
}
