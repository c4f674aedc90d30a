/*
 * Wraps the measurements that make up one limit usage pattern.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.LimitUsage
{
	public class LimitUsagePattern : IMeasurementPattern
	{
		#region members

		private readonly List<DataMeasurement> _Measurements;

		#endregion

		#region constructors

		internal LimitUsagePattern(List<DataMeasurement> measurements)
		{
			// The list is kept by reference and exposed read-only through PatternMeasurements
			// without copying, so later changes made by its owner show through. A null list
			// throws.
			_Measurements = measurements ?? throw new ArgumentNullException(nameof(measurements));
		}

		#endregion

		#region methods

		#endregion

		#region properties

		public IReadOnlyList<DataMeasurement> PatternMeasurements => _Measurements;

		#endregion
	}
}
