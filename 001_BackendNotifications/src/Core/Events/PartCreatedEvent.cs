/*
 * Records parts created under a parent part, stored as parentPartUuid and partUuids, which
 * BusinessEventExtensions reads by the same keys.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events
{
    public class PartCreatedEvent : BusinessEvent.BusinessEvent
    {
        public PartCreatedEvent(Guid uuid, DateTime created, Guid parentPartId, Guid[] partIds)
            : base(BusinessEventType.PartCreated, uuid, created, CreateProperties(parentPartId, partIds))
        {
        }

        public Guid ParentPartId => GetPropertyValueAsUuid("parentPartUuid");

        public Guid[] PartUuids => GetPropertyValueAsUuidList("partUuids");

        private static BusinessEventProperty[] CreateProperties(Guid parentPartId, Guid[] partIds)
        {
            return new[]
            {
                new BusinessEventProperty("parentPartUuid", parentPartId),
                new BusinessEventProperty("partUuids", partIds)
            };
        }

        /// <summary>
        /// Create generates a fresh event uuid. The part array is kept by reference, so PartUuids
        /// returns the caller's own array.
        /// </summary>
        public static PartCreatedEvent Create(DateTime created, Guid parentPartId, Guid[] partIds)
        {
            return new PartCreatedEvent(Guid.NewGuid(), created, parentPartId, partIds);
        }
    }
}
