using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Oscillation
{
    class OscillationPattern : IMeasurementPattern
    {
        private readonly List<DataMeasurement> mMeasurements;

        public OscillationPattern(List<DataMeasurement> measurements)
        {
            mMeasurements = measurements ?? throw new ArgumentNullException(nameof(measurements));
        }

        public IReadOnlyList<DataMeasurement> PatternMeasurements => mMeasurements;
    }
}
