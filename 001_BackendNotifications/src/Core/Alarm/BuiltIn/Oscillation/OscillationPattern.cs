/*
 * Holds the measurements that make up one detected oscillation pattern and exposes them read-only
 * for scanning and notification building.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Oscillation
{
    class OscillationPattern : IMeasurementPattern
    {
        private readonly List<DataMeasurement> _Measurements;

        public OscillationPattern(List<DataMeasurement> measurements)
        {
            // A null list throws. The list reference is stored, not copied.
            _Measurements = measurements ?? throw new ArgumentNullException(nameof(measurements));
        }

        public IReadOnlyList<DataMeasurement> PatternMeasurements => _Measurements;
    }
}
