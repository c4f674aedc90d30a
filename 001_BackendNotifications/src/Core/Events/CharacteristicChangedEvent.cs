/*
 * Wraps a CharacteristicUpdated business event whose payload is two named properties: the ids of
 * the changed characteristics and the id of their parent part. The constructor packs both into
 * properties, and the two accessors read them back by the same keys.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events
{
	public class CharacteristicChangedEvent : BusinessEvent.BusinessEvent
	{
		public CharacteristicChangedEvent(Guid uuid, DateTime created, Guid parentPartId, Guid[] characteristicIds) :
		base(BusinessEventType.CharacteristicUpdated, uuid, created, CreateProperties(parentPartId, characteristicIds))
		{
		}

		private static BusinessEventProperty[] CreateProperties(Guid parentPartId, IEnumerable<Guid> characteristicIds)
		{
			// These keys must match the ones read by CharacteristicIds and ParentPartId. Renaming
			// either side breaks the round trip.
			return new BusinessEventProperty[]
			{
				new BusinessEventProperty("characteristicUuids", characteristicIds),
				new BusinessEventProperty("parentPartUuid", parentPartId)
			};
		}

		public IEnumerable<Guid> CharacteristicIds => GetPropertyValueAsUuidList("characteristicUuids");

		public Guid ParentPartId => GetPropertyValueAsUuid("parentPartUuid");

		public static CharacteristicChangedEvent Create(DateTime created, Guid parentPartId, Guid[] characteristicIds)
		{
			return new CharacteristicChangedEvent(Guid.NewGuid(), created, parentPartId, characteristicIds);
		}
	}
}
