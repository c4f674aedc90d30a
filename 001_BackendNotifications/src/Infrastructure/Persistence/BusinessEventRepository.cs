/*
 * Stores and loads business events through the ORM connection, splitting each event into one Event
 * row plus EventProperty rows linked by the event's ID. Writes insert the event rows before their
 * property rows. Reads fetch events oldest first, load all of their properties in a single query,
 * group those by event ID and rebuild the core events from both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping;
using Zenlelio.WELVIREL.PiWeb.ORM.Conditions;
using Zenlelio.WELVIREL.PiWeb.ORM.Queries;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
	public class BusinessEventRepository(IQdbDataContextConnection connection) : IBusinessEventRepository
	{
		/// <summary>
		/// A null connection fails at construction, so the later methods use the model without
		/// checking it.
		/// </summary>
		private readonly IQdbDataContextConnection _Connection = connection ?? throw new ArgumentNullException(nameof(connection));

		/// <summary>
		/// Loads the property rows of all given events in one query and groups them by event ID; an
		/// event with no property rows gets no key. For events with IDs 1 and 2 where only 1 has
		/// properties, the dictionary holds only key 1.
		/// </summary>
		private static Dictionary<long, IGrouping<long, EventProperty>> FetchEventProperties(Orm.Model.Alarms.Tables.EventPropertyTable eventPropertyTable,
			IEnumerable<Event> events)
		{
			return eventPropertyTable.Select(Condition.Contains(eventPropertyTable.EventID, events.Select(e => e.ID).ToArray())).GroupBy(k => k.EventID).ToDictionary(k => k.Key);
		}

		/// <summary>
		/// Rebuilds core events in the order given and skips any event with no entry in the
		/// property dictionary, so the result can be shorter than the input.
		/// </summary>
		private static IEnumerable<IBusinessEvent> CreateBusinessEvents(IEnumerable<Event> events, Dictionary<long, IGrouping<long, EventProperty>> eventProperties)
		{
			List<IBusinessEvent> businessEvents = [];

			foreach (Event? @event in events)
			{
				if (eventProperties.TryGetValue(@event.ID, out IGrouping<long, EventProperty>? properties))
				{
					businessEvents.Add(@event.ToCore(properties));
				}
			}

			return businessEvents;
		}

		public void CreateEvent(IBusinessEvent businessEvent)
		{
			Event? mappingEvent = businessEvent.ToMapping();
			// The properties take the mapped event's ID so the rows link; the event row is
			// inserted first, ahead of the rows that refer to it.
			IEnumerable<EventProperty>? mappingProperties = businessEvent.ToMappingEventProperties(mappingEvent.ID);

			_ = _Connection.Model.Tables.Event.Insert(mappingEvent, false);
			_ = _Connection.Model.Tables.EventProperty.Insert(mappingProperties);
		}

		public void CreateEvents(IEnumerable<IBusinessEvent> businessEvents)
		{
			// ToArray runs ToMapping once per event, so both inserts below work on the same
			// mapping instances and IDs; a deferred Select would build new mapping objects on each
			// enumeration.
			var events = businessEvents.Select(e => new
			{
				MappingEvent = e.ToMapping(),
				OriginalEvent = e
			}).ToArray();

			_ = _Connection.Model.Tables.Event.Insert(events.Select(e => e.MappingEvent), false);
			_ = _Connection.Model.Tables.EventProperty.Insert(events.SelectMany(e => e.OriginalEvent.ToMappingEventProperties(e.MappingEvent.ID)));
		}

		public IEnumerable<IBusinessEvent> GetAllEvents()
		{
			Orm.Model.Alarms.Tables.EventTable eventTable = _Connection.Model.Tables.Event;
			Orm.Model.Alarms.Tables.EventPropertyTable eventPropertyTable = _Connection.Model.Tables.EventProperty;

			// Ascending Created order returns the oldest events first.
			Event[] events = eventTable.Select(eventTable.AllColumns, orders: new QueryOrder(QueryOrderDirection.Ascending, eventTable.Created)).ToArray();
			Dictionary<long, IGrouping<long, EventProperty>> eventProperties = FetchEventProperties(eventPropertyTable, events);

			return CreateBusinessEvents(events, eventProperties);
		}

		public IEnumerable<IBusinessEvent> GetEvents(int count)
		{
			// A zero or negative count returns an empty result without querying the database.
			if (count < 1)
			{
				return [];
			}

			Orm.Model.Alarms.Tables.EventTable eventTable = _Connection.Model.Tables.Event;
			Orm.Model.Alarms.Tables.EventPropertyTable eventPropertyTable = _Connection.Model.Tables.EventProperty;

			// count is passed to the query together with the ascending Created order.
			var events = eventTable.Select(eventTable.AllColumns, count, orders: new QueryOrder(QueryOrderDirection.Ascending, eventTable.Created)).ToList();
			Dictionary<long, IGrouping<long, EventProperty>> eventProperties = FetchEventProperties(eventPropertyTable, events);

			return CreateBusinessEvents(events, eventProperties);
		}

		public void DeleteEvent(IBusinessEvent businessEvent)
		{
			Orm.Model.Alarms.Tables.EventTable eventTable = _Connection.Model.Tables.Event;
			// Matches on Uuid, not on the numeric ID.
			var condition = Condition.IsEqual(eventTable.Uuid, businessEvent.Uuid, true);
			_ = eventTable.Delete(condition);
		}

		public void DeleteAllEvents()
		{
			// Condition.True matches every row of the Event table; only that table is named here.
			_ = _Connection.Model.Tables.Event.Delete(Condition.True);
		}
	}
}
