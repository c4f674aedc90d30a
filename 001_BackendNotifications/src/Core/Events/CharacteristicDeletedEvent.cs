/*
 * Records that characteristics were deleted under a parent part, storing the parent uuid and the
 * deleted characteristic uuids under the same keys as the creation event.
 */
using System;
using System.Collections;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events
{
    public class CharacteristicDeletedEvent : BusinessEvent.BusinessEvent
    {
        public CharacteristicDeletedEvent(Guid uuid, DateTime created, Guid parentPartId, Guid[] characteristicIds)
            : base(BusinessEventType.CharacteristicDeleted, uuid, created, CreateProperties(parentPartId, characteristicIds))
        {
        }

        public Guid ParentPartId => GetPropertyValueAsUuid("parentPartUuid");

        public Guid[] CharacteristicUuids => GetPropertyValueAsUuidList("characteristicUuids");

        /// <summary>
        /// The parameter is a non-generic IEnumerable, but the constructor only passes a Guid[].
        /// The stored object therefore stays an array, so the Guid[] cast in CharacteristicUuids
        /// succeeds.
        /// </summary>
        private static BusinessEventProperty[] CreateProperties(Guid parentPartId, IEnumerable characteristicIds)
        {
            return new[]
            {
                new BusinessEventProperty("parentPartUuid", parentPartId),
                new BusinessEventProperty("characteristicUuids", characteristicIds)
            };
        }

        public static CharacteristicDeletedEvent Create(DateTime created, Guid parentPartId, Guid[] characteristicIds)
        {
            return new CharacteristicDeletedEvent(Guid.NewGuid(), created, parentPartId, characteristicIds);
        }
    }
}
