/*
 * Holds one detected run of measurements together with its ascending or descending tendency;
 * TrendPatternNotificationBuilder reads the tendency and the measurements' timestamps, count and
 * UUIDs from it.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Trend
{
	internal class TrendPattern : IMeasurementPattern
	{
		private readonly List<DataMeasurement> _Measurements;

		internal TrendPattern(ValueTendency trendTendency, List<DataMeasurement> measurements)
		{
			TrendTendency = trendTendency;
			// The caller's list is stored by reference, so later changes to that list show through
			// PatternMeasurements.
			_Measurements = measurements ?? throw new ArgumentNullException(nameof(measurements));
		}

		public ValueTendency TrendTendency { get; }
		public IReadOnlyList<DataMeasurement> PatternMeasurements => _Measurements;
	}
}
