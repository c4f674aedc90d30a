// Stand-in for the ORM model's business event tables and rows.
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Tables;
using Zenlelio.WELVIREL.PiWeb.ORM.Queries;
using Zenlelio.WELVIREL.PiWeb.ORM.Tables;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model
{
	public partial class QdbTables
	{
		public EventTable Event => Get(d => new EventTable(d, EventProperty));

		public EventPropertyTable EventProperty => Get(d => new EventPropertyTable(d));
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping
{
	public enum Trigger
	{
		Time,
		PartCreated,
		PartRenamed,
		PartUpdated,
		PartDeleted,
		CharacteristicCreated,
		CharacteristicRenamed,
		CharacteristicUpdated,
		CharacteristicDeleted,
		MeasurementCreated,
		MeasurementUpdated,
		MeasurementDeleted,
		RawDataEntryCreated,
		RawDataEntryUpdated,
		RawDataEntryDeleted
	}

	public class Event
	{
		public long ID { get; set; }
		public Guid Uuid { get; set; }
		public DateTime Created { get; set; }
		public Trigger Type { get; set; }
	}

	public class EventProperty
	{
		public EventProperty()
		{ }

		public EventProperty(long eventId, string key, object value)
		{
			EventID = eventId;
			Key = key;
			Value = value;
		}

		public long EventID { get; set; }
		public string Key { get; set; }
		public object Value { get; set; }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Tables
{
	public class EventTable : Table<Event>
	{
		public EventTable(InMemoryDatabase database, EventPropertyTable properties) : base(database, "Event", nameof(Mapping.Event.ID))
		{
			ID = Column(nameof(ID));
			Uuid = Column(nameof(Uuid));
			Created = Column(nameof(Created));
			Type = Column(nameof(Type));
			CascadeDelete(properties, ID, properties.EventID);
		}

		public TableColumn ID { get; }
		public TableColumn Uuid { get; }
		public TableColumn Created { get; }
		public TableColumn Type { get; }

		public IEnumerable<Event> Select(TableColumn[] columns, QueryOrder orders) => Select(columns, int.MaxValue, null, orders);

		public IEnumerable<Event> Select(TableColumn[] columns, int count, QueryOrder orders) => Select(columns, count, null, orders);

		/// <summary>Inserts the event; its ID is generated and written back.</summary>
		public Event Insert(Event row, bool identityInsert) => Insert(row);

		public int Insert(IEnumerable<Event> rows, bool identityInsert) => Insert(rows);
	}

	public class EventPropertyTable : Table<EventProperty>
	{
		public EventPropertyTable(InMemoryDatabase database) : base(database, "EventProperty")
		{
			EventID = Column(nameof(EventID));
		}

		public TableColumn EventID { get; }
	}
}
