/*
 * Records that subparts of a parent part were updated, using the PartUpdated type with the
 * partUuids and parentPartUuid properties.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events
{
    public class PartChangedEvent : BusinessEvent.BusinessEvent
    {
        public PartChangedEvent(Guid uuid, DateTime created, Guid parentPartId, Guid[] partIds)
            : base(BusinessEventType.PartUpdated, uuid, created, CreateProperties(parentPartId, partIds))
        {
        }

        /// <summary>
        /// Returns the stored Guid[] as IEnumerable&lt;Guid&gt;; a null array passed to the
        /// constructor reads back as null.
        /// </summary>
        public IEnumerable<Guid> PartIds => GetPropertyValueAsUuidList("partUuids");

        public Guid ParentPartId => GetPropertyValueAsUuid("parentPartUuid");

        private static BusinessEventProperty[] CreateProperties(Guid parentPartId, IEnumerable<Guid> partIds)
        {
            // Part uuids come first, so ToString lists them before the parent part. Create assigns
            // each event a new random uuid.
            return new[]
            {
                new BusinessEventProperty("partUuids", partIds),
                new BusinessEventProperty("parentPartUuid", parentPartId)
            };
        }

        public static PartChangedEvent Create(DateTime created, Guid parentPartId, Guid[] partIds)
        {
            return new PartChangedEvent(Guid.NewGuid(), created, parentPartId, partIds);
        }
    }
}
