/*
 * Maps business events between the core model and the ORM persistence model in both directions. A
 * stored event is an Event row plus key/value EventProperty rows linked to it by an event id.
 * ToMapping and ToMappingEventProperties produce these two parts, and ToCore rebuilds a typed core
 * event from them, choosing the class by event type and converting values through property
 * definitions. Further helpers read or test a single property on a core event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping;
using Event = Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping.Event;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
	public static class BusinessEventExtensions
	{
		/// <summary>
		/// Properties are not part of this row; ToMappingEventProperties maps them separately using
		/// the event's id.
		/// </summary>
		public static Event ToMapping(this IBusinessEvent businessEvent)
		{
			return new Event
			{
				Uuid = businessEvent.Uuid,
				Created = businessEvent.Created,
				Type = businessEvent.Type.ToMapping()
			};
		}

		/// <summary>
		/// Each property becomes one row carrying eventId; ToList builds the rows here rather than
		/// leaving a lazy query for the caller.
		/// </summary>
		public static IEnumerable<EventProperty> ToMappingEventProperties(this IBusinessEvent businessEvent, long eventId)
		{
			return businessEvent.Properties.Select(p => new EventProperty(eventId, p.Key, p.Value)).ToList();
		}

		/// <summary>
		/// Returns null when either input is null or the stored type has no case below; otherwise
		/// it reads the properties that event type needs, so a missing required key makes the
		/// lookup throw.
		/// </summary>
		public static IBusinessEvent ToCore(this Event mappingEvent, IEnumerable<EventProperty> properties)
		{
			if (mappingEvent == null || properties == null)
				return null;

			// Built once because each case looks up two properties, and the source sequence would
			// otherwise be enumerated again for every lookup.
			var propertyList = properties.ToList();
			// Created, deleted and updated events carry a parent part uuid plus the affected
			// items, and the Updated types build the *ChangedEvent classes; renamed events carry
			// old and new paths instead. For example, a stored PartRenamed event yields a
			// PartRenamedEvent from its OldPath and NewPath properties.
			switch (mappingEvent.Type.ToCore())
			{
				case BusinessEventType.CharacteristicCreated:
					var parentPartUuid = GetPropertyValue(propertyList, PropertyDefinitions.ParentPartUuid);
					var characteristics = GetPropertyValue(propertyList, PropertyDefinitions.Characteristics);
					return new CharacteristicCreatedEvent(mappingEvent.Uuid, mappingEvent.Created, parentPartUuid, characteristics);
				case BusinessEventType.PartCreated:
					parentPartUuid = GetPropertyValue(propertyList, PropertyDefinitions.ParentPartUuid);
					var parts = GetPropertyValue(propertyList, PropertyDefinitions.Parts);
					return new PartCreatedEvent(mappingEvent.Uuid, mappingEvent.Created, parentPartUuid, parts);
				case BusinessEventType.CharacteristicDeleted:
					parentPartUuid = GetPropertyValue(propertyList, PropertyDefinitions.ParentPartUuid);
					characteristics = GetPropertyValue(propertyList, PropertyDefinitions.Characteristics);
					return new CharacteristicDeletedEvent(mappingEvent.Uuid, mappingEvent.Created, parentPartUuid, characteristics);
				case BusinessEventType.PartDeleted:
					parentPartUuid = GetPropertyValue(propertyList, PropertyDefinitions.ParentPartUuid);
					parts = GetPropertyValue(propertyList, PropertyDefinitions.Parts);
					return new PartDeletedEvent(mappingEvent.Uuid, mappingEvent.Created, parentPartUuid, parts);
				case BusinessEventType.CharacteristicRenamed:
					var oldPath = GetPropertyValue(propertyList, PropertyDefinitions.OldPath);
					var newPath = GetPropertyValue(propertyList, PropertyDefinitions.NewPath);
					return new CharacteristicRenamedEvent(mappingEvent.Uuid, mappingEvent.Created, oldPath, newPath);
				case BusinessEventType.PartRenamed:
					oldPath = GetPropertyValue(propertyList, PropertyDefinitions.OldPath);
					newPath = GetPropertyValue(propertyList, PropertyDefinitions.NewPath);
					return new PartRenamedEvent(mappingEvent.Uuid, mappingEvent.Created, oldPath, newPath);
				case BusinessEventType.CharacteristicUpdated:
					parentPartUuid = GetPropertyValue(propertyList, PropertyDefinitions.ParentPartUuid);
					characteristics = GetPropertyValue(propertyList, PropertyDefinitions.Characteristics);
					return new CharacteristicChangedEvent(mappingEvent.Uuid, mappingEvent.Created, parentPartUuid, characteristics);
				case BusinessEventType.PartUpdated:
					parentPartUuid = GetPropertyValue(propertyList, PropertyDefinitions.ParentPartUuid);
					parts = GetPropertyValue(propertyList, PropertyDefinitions.Parts);
					return new PartChangedEvent(mappingEvent.Uuid, mappingEvent.Created, parentPartUuid, parts);
				case BusinessEventType.MeasurementCreated:
					parentPartUuid = GetPropertyValue(propertyList, PropertyDefinitions.ParentPartUuid);
					var measurements = GetPropertyValue(propertyList, PropertyDefinitions.Measurements);
					return new MeasurementsCreatedEvent(mappingEvent.Uuid, mappingEvent.Created, parentPartUuid, measurements);
				case BusinessEventType.MeasurementDeleted:
					parentPartUuid = GetPropertyValue(propertyList, PropertyDefinitions.ParentPartUuid);
					measurements = GetPropertyValue(propertyList, PropertyDefinitions.Measurements);
					return new MeasurementsDeletedEvent(mappingEvent.Uuid, mappingEvent.Created, parentPartUuid, measurements);
				case BusinessEventType.MeasurementUpdated:
					parentPartUuid = GetPropertyValue(propertyList, PropertyDefinitions.ParentPartUuid);
					measurements = GetPropertyValue(propertyList, PropertyDefinitions.Measurements);
					return new MeasurementsChangedEvent(mappingEvent.Uuid, mappingEvent.Created, parentPartUuid, measurements);
				default:
					return null;
			}
		}

		/// <summary>
		/// Takes the first property with the definition's key and converts its stored value to T;
		/// First throws InvalidOperationException when no property has that key, and duplicate keys
		/// resolve to the earliest one.
		/// </summary>
		private static T GetPropertyValue<T>(this IEnumerable<EventProperty> properties, PropertyDefinition<T> propertyDefinition)
		{
			var property = properties.First(p => p.Key == propertyDefinition.Key);
			return propertyDefinition.ToTypedValue(property.Value);
		}

		/// <summary>
		/// Same lookup on a core event's own properties and the same throw on a missing key; call
		/// ContainsProperty first when the key may be absent.
		/// </summary>
		public static T GetPropertyValue<T>(this IBusinessEvent businessEvent, PropertyDefinition<T> propertyDefinition)
		{
			var property = businessEvent.Properties.First(p => p.Key == propertyDefinition.Key);
			return propertyDefinition.ToTypedValue(property.Value);
		}

		/// <summary>
		/// Matches by key only and does not convert the value.
		/// </summary>
		public static bool ContainsProperty<T>(this IBusinessEvent businessEvent, PropertyDefinition<T> propertyDefinition)
		{
			return businessEvent.Properties.Any(p => p.Key == propertyDefinition.Key);
		}
	}
}
