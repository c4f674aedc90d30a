/*
 * Records measurements deleted under a parent part, using the MeasurementDeleted type with the
 * parentPartUuid and measurementUuids properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events
{
    public class MeasurementsDeletedEvent : BusinessEvent.BusinessEvent
    {
        public MeasurementsDeletedEvent(Guid uuid, DateTime created, Guid parentPartId, Guid[] measurementIds)
            : base(BusinessEventType.MeasurementDeleted, uuid, created, CreateProperties(parentPartId, measurementIds))
        {
        }

        public Guid ParentPartId => GetPropertyValueAsUuid("parentPartUuid");

        public IEnumerable<Guid> MeasurementIds => GetPropertyValueAsUuidList("measurementUuids");

        /// <summary>
        /// Takes a non-generic IEnumerable, but the constructor passes a Guid[]. The stored value
        /// is still that array, so the array cast behind MeasurementIds succeeds and
        /// GetMeasurementUuids can read it.
        /// </summary>
        private static BusinessEventProperty[] CreateProperties(Guid parentPartId, IEnumerable measurementIds)
        {
            return new[]
            {
                new BusinessEventProperty("parentPartUuid", parentPartId),
                new BusinessEventProperty("measurementUuids", measurementIds)
            };
        }

        public static MeasurementsDeletedEvent Create(DateTime created, Guid parentPartId, Guid[] measurementIds)
        {
            return new MeasurementsDeletedEvent(Guid.NewGuid(), created, parentPartId, measurementIds);
        }
    }
}
