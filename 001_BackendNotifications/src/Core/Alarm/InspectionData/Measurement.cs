/*
 * Wraps a domain measurement for alarm rules, keeping its uuid, its part uuid, its attributes and
 * a read-only map from characteristic uuid to measured value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.InspectionData;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.InspectionData
{
    public class Measurement : IMeasurement
    {
        public Measurement(DataMeasurement dataMeasurement)
        {
            if (dataMeasurement == null)
            {
                throw new ArgumentNullException(nameof(dataMeasurement));
            }

            Uuid = dataMeasurement.Uuid;
            PartUuid = dataMeasurement.PartUuid;

            // This is a deferred query: each enumeration builds fresh Attribute wrappers from the
            // domain measurement's attributes.
            Attributes = dataMeasurement.Attributes.Select(a => new Attribute(a));
            Values = GetValues(dataMeasurement);
        }

        /// <summary>
        /// Makes one entry per characteristic, keyed by its uuid. ToDictionary throws
        /// ArgumentException if two characteristics share a uuid, and the read-only wrapper stops
        /// callers from changing the map.
        /// </summary>
        private static IReadOnlyDictionary<Guid, IMeasurementValue> GetValues(DataMeasurement dataMeasurement)
        {
            return new ReadOnlyDictionary<Guid, IMeasurementValue>(
                dataMeasurement.Characteristics.ToDictionary(characteristic => characteristic.Uuid,
                    characteristic => (IMeasurementValue) new MeasurementValue(characteristic.Uuid, characteristic.Value.MeasuredValue)));
        }

        public Guid Uuid { get; }

        public Guid PartUuid { get; }

        public IEnumerable<IAttribute> Attributes { get; }

        public IReadOnlyDictionary<Guid, IMeasurementValue> Values { get; }
    }
}
