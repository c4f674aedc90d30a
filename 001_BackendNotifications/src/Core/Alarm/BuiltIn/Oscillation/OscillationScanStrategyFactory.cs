/*
 * Creates a new OscillationScanStrategy on each call, always for the characteristic fixed at
 * construction, so every scan starts with empty direction state and empty settled sets.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Oscillation
{
	internal class OscillationScanStrategyFactory : IScanStrategyFactory<OscillationPattern>
	{
		private readonly Guid _CharacteristicUuid;

		internal OscillationScanStrategyFactory( Guid characteristicUuid )
		{
			_CharacteristicUuid = characteristicUuid;
		}

		public IScanStrategy<OscillationPattern> Create()
		{
			return new OscillationScanStrategy( _CharacteristicUuid );
		}
	}
}
