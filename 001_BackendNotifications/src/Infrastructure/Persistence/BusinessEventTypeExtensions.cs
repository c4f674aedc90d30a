/*
 * Converts core business event types to ORM trigger values and back through one fixed two-way map,
 * so an event's type survives the trip between core and storage. Both directions read the same
 * table, which keeps them consistent with each other.
 */
using System.Collections.Generic;

using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
	internal static class BusinessEventTypeExtensions
	{
		/// <summary>
		/// Holds 15 one-to-one pairs, and each pair serves both directions, so a new business event
		/// type needs a pair here before it can be converted either way.
		/// </summary>
		private static readonly IBidiDictionary<BusinessEventType, Trigger> Map = new BidiDictionary<BusinessEventType, Trigger>(new Dictionary<BusinessEventType, Trigger>
		{
			{ BusinessEventType.Time, Trigger.Time },
			{ BusinessEventType.PartCreated, Trigger.PartCreated },
			{ BusinessEventType.PartRenamed, Trigger.PartRenamed },
			{ BusinessEventType.PartUpdated, Trigger.PartUpdated },
			{ BusinessEventType.PartDeleted, Trigger.PartDeleted },
			{ BusinessEventType.CharacteristicCreated, Trigger.CharacteristicCreated },
			{ BusinessEventType.CharacteristicRenamed, Trigger.CharacteristicRenamed },
			{ BusinessEventType.CharacteristicUpdated, Trigger.CharacteristicUpdated },
			{ BusinessEventType.CharacteristicDeleted, Trigger.CharacteristicDeleted },
			{ BusinessEventType.MeasurementCreated, Trigger.MeasurementCreated },
			{ BusinessEventType.MeasurementUpdated, Trigger.MeasurementUpdated },
			{ BusinessEventType.MeasurementDeleted, Trigger.MeasurementDeleted },
			{ BusinessEventType.RawDataEntryCreated, Trigger.RawDataEntryCreated },
			{ BusinessEventType.RawDataEntryUpdated, Trigger.RawDataEntryUpdated },
			{ BusinessEventType.RawDataEntryDeleted, Trigger.RawDataEntryDeleted }
		});

		/// <summary>
		/// Looks up the trigger paired with the core type through the map's indexer.
		/// </summary>
		public static Trigger ToMapping(this BusinessEventType eventType)
		{
			return Map[eventType];
		}

		/// <summary>
		/// Reverse lookup on the same map, so ToCore(ToMapping(t)) gives back t for every listed
		/// type.
		/// </summary>
		public static BusinessEventType ToCore(this Trigger trigger)
		{
			return Map[trigger];
		}
	}
}
