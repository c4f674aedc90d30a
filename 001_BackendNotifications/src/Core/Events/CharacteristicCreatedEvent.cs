/*
 * Records that characteristics were created under a parent part, stored as the parentPartUuid and
 * characteristicUuids properties, which BusinessEventExtensions reads back by the same keys.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events
{
    public class CharacteristicCreatedEvent : BusinessEvent.BusinessEvent
    {
        public CharacteristicCreatedEvent(Guid uuid, DateTime created, Guid parentPartId, Guid[] characteristicIds)
            : base(BusinessEventType.CharacteristicCreated, uuid, created, CreateProperties(parentPartId, characteristicIds))
        {
        }

        private static BusinessEventProperty[] CreateProperties(Guid parentPartId, Guid[] characteristicIds)
        {
            return new[]
            {
                new BusinessEventProperty("parentPartUuid", parentPartId),
                new BusinessEventProperty("characteristicUuids", characteristicIds)
            };
        }

        public Guid ParentPartId => GetPropertyValueAsUuid("parentPartUuid");

        public Guid[] CharacteristicUuids => GetPropertyValueAsUuidList("characteristicUuids");

        public static CharacteristicCreatedEvent Create(DateTime created, Guid parentPartId, Guid[] characteristicIds)
        {
            // Each call draws a new random event uuid. The characteristic array is stored by
            // reference, so later changes to it show through CharacteristicUuids.
            return new CharacteristicCreatedEvent(Guid.NewGuid(), created, parentPartId, characteristicIds);
        }
    }
}
