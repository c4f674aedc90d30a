/*
 * Records that measurements under a parent part were updated, using the MeasurementUpdated event
 * type and the measurementUuids and parentPartUuid properties.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events
{
    public class MeasurementsChangedEvent : BusinessEvent.BusinessEvent
    {
        public MeasurementsChangedEvent(Guid uuid, DateTime created, Guid parentPartId, Guid[] measurementIds)
            : base(BusinessEventType.MeasurementUpdated, uuid, created, CreateProperties(parentPartId, measurementIds))
        {
        }

        /// <summary>
        /// Exposes the stored Guid[] as IEnumerable&lt;Guid&gt;; no copy is made, so changes to the
        /// caller's array show through.
        /// </summary>
        public IEnumerable<Guid> MeasurementIds => GetPropertyValueAsUuidList("measurementUuids");

        public Guid ParentPartId => GetPropertyValueAsUuid("parentPartUuid");

        private static BusinessEventProperty[] CreateProperties(Guid parentPartId, IEnumerable<Guid> measurementIds)
        {
            // Measurement uuids come first in the array, so ToString lists them before the parent
            // part. Create gives each event a fresh random uuid.
            return new[]
            {
                new BusinessEventProperty("measurementUuids", measurementIds),
                new BusinessEventProperty("parentPartUuid", parentPartId)
            };
        }

        public static MeasurementsChangedEvent Create(DateTime created, Guid parentPartId, Guid[] measurementIds)
        {
            return new MeasurementsChangedEvent(Guid.NewGuid(), created, parentPartId, measurementIds);
        }
    }
}
