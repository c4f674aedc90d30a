/*
 * Hands out a new trend scan strategy on each call, each one bound to the characteristic given at
 * construction, so scans share no state.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Trend
{
	internal class TrendScanStrategyFactory : IScanStrategyFactory<TrendPattern>
	{
		private readonly Guid _CharacteristicUuid;

		internal TrendScanStrategyFactory( Guid characteristicUuid )
		{
			_CharacteristicUuid = characteristicUuid;
		}

		public IScanStrategy<TrendPattern> Create()
		{
			return new TrendScanStrategy( _CharacteristicUuid );
		}
	}
}
