/*
 * Records parts deleted under a parent part, storing the parent uuid and the deleted part uuids
 * under the same keys as the creation event.
 */
using System;
using System.Collections;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events
{
    public class PartDeletedEvent : BusinessEvent.BusinessEvent
    {
        public PartDeletedEvent(Guid uuid, DateTime created, Guid parentPartId, Guid[] partIds)
            : base(BusinessEventType.PartDeleted, uuid, created, CreateProperties(parentPartId, partIds))
        {
        }

        public Guid ParentPartId => GetPropertyValueAsUuid("parentPartUuid");

        public Guid[] PartUuids => GetPropertyValueAsUuidList("partUuids");

        /// <summary>
        /// Accepts a non-generic IEnumerable, but only a Guid[] arrives from the constructor. The
        /// Guid[] cast in PartUuids and in GetPartUuids therefore succeeds.
        /// </summary>
        private static BusinessEventProperty[] CreateProperties(Guid parentPartId, IEnumerable partIds)
        {
            return new[]
            {
                new BusinessEventProperty("parentPartUuid", parentPartId),
                new BusinessEventProperty("partUuids", partIds)
            };
        }

        public static PartDeletedEvent Create(DateTime created, Guid parentPartId, Guid[] partIds)
        {
            return new PartDeletedEvent(Guid.NewGuid(), created, parentPartId, partIds);
        }
    }
}
