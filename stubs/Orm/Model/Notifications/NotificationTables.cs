// Stand-in for the ORM model's notification tables and rows.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Mapping;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Tables;
using Zenlelio.WELVIREL.PiWeb.ORM.Conditions;
using Zenlelio.WELVIREL.PiWeb.ORM.Tables;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model
{
	public partial class QdbTables
	{
		public NotificationTable Notification => Get(d => new NotificationTable(d, NotificationProperty, NotificationPart, NotificationCharacteristic, NotificationMeasurement));

		public DeletedNotificationTable DeletedNotification => Get(d => new DeletedNotificationTable(d));

		public NotificationPropertyTable NotificationProperty => Get(d => new NotificationPropertyTable(d));

		public NotificationPartTable NotificationPart => Get(d => new NotificationPartTable(d));

		public NotificationCharacteristicTable NotificationCharacteristic => Get(d => new NotificationCharacteristicTable(d));

		public NotificationMeasurementTable NotificationMeasurement => Get(d => new NotificationMeasurementTable(d));
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Mapping
{
	public enum NotificationReadStatus { Unread, Read }

	public enum NotificationMarkStatus { Unmarked, Marked }

	public enum NotificationChangeStatus { NotChanged, Changed }

	public enum NotificationPriority { Critical, High, Medium, Low }

	public enum NotificationDataType { Guid, Numeric, DateTime, Boolean, String, Integer }

	public class Notification
	{
		public int ID { get; set; }
		public Guid Uuid { get; set; }
		public string UserName { get; set; }
		public Guid AlarmRuleUuid { get; set; }
		public string Type { get; set; }
		public string Subject { get; set; }
		public string Message { get; set; }
		public string Source { get; set; }
		public NotificationPriority Priority { get; set; }
		public DateTime Created { get; set; }
		public DateTime Modified { get; set; }
		public NotificationReadStatus ReadStatus { get; set; }
		public NotificationMarkStatus MarkStatus { get; set; }
		public NotificationChangeStatus ChangeStatus { get; set; }
	}

	public class DeletedNotification
	{
		public Guid Uuid { get; set; }
		public string UserName { get; set; }
		public DateTime Deleted { get; set; }
	}

	public class NotificationProperty
	{
		public int NotificationID { get; set; }
		public NotificationDataType DataType { get; set; }
		public string Key { get; set; }
		public object Value { get; set; }
	}

	public class NotificationPart
	{
		public int NotificationID { get; set; }
		public Guid PartUuid { get; set; }
	}

	public class NotificationCharacteristic
	{
		public int NotificationID { get; set; }
		public Guid CharacteristicUuid { get; set; }
	}

	public class NotificationMeasurement
	{
		public int NotificationID { get; set; }
		public Guid MeasurementUuid { get; set; }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Tables
{
	public class NotificationTable : Table<Mapping.Notification>
	{
		public NotificationTable(InMemoryDatabase database, params Table[] children) : base(database, "Notification", nameof(Mapping.Notification.ID))
		{
			ID = Column(nameof(ID));
			Uuid = Column(nameof(Uuid));
			UserName = Column(nameof(UserName));
			AlarmRuleUuid = Column(nameof(AlarmRuleUuid));
			Type = Column(nameof(Type));
			Subject = Column(nameof(Subject));
			Message = Column(nameof(Message));
			Source = Column(nameof(Source));
			Priority = Column(nameof(Priority));
			Created = Column(nameof(Created));
			ModifiedDate = Column(nameof(ModifiedDate), nameof(Mapping.Notification.Modified));
			ReadStatus = Column(nameof(ReadStatus));
			MarkStatus = Column(nameof(MarkStatus));
			ChangeStatus = Column(nameof(ChangeStatus));
			foreach (var child in children)
				CascadeDelete(child, ID, child.AllColumns.First(c => c.Name == "NotificationID"));
		}

		public TableColumn ID { get; }
		public TableColumn Uuid { get; }
		public TableColumn UserName { get; }
		public TableColumn AlarmRuleUuid { get; }
		public TableColumn Type { get; }
		public TableColumn Subject { get; }
		public TableColumn Message { get; }
		public TableColumn Source { get; }
		public TableColumn Priority { get; }
		public TableColumn Created { get; }
		public TableColumn ModifiedDate { get; }
		public TableColumn ReadStatus { get; }
		public TableColumn MarkStatus { get; }
		public TableColumn ChangeStatus { get; }

		public Mapping.Notification Select(Guid uuid) => SelectSingle(Condition.IsEqual(Uuid, uuid));

		public Mapping.Notification Select(Guid uuid, string userName)
			=> SelectSingle(Condition.And(Condition.IsEqual(Uuid, uuid), Condition.UserNameStringMatch(UserName, userName, true)));
	}

	public class DeletedNotificationTable : Table<DeletedNotification>
	{
		private readonly TableColumn _Uuid;
		private readonly TableColumn _UserName;
		private readonly TableColumn _Deleted;

		public DeletedNotificationTable(InMemoryDatabase database) : base(database, "DeletedNotification")
		{
			_Uuid = Column(nameof(DeletedNotification.Uuid));
			_UserName = Column(nameof(DeletedNotification.UserName));
			_Deleted = Column(nameof(DeletedNotification.Deleted));
		}

		public IEnumerable<DeletedNotification> Select(string userName) => Select(Condition.UserNameStringMatch(_UserName, userName, true));

		public IEnumerable<DeletedNotification> Select(string userName, DateTime since)
			=> Select(Condition.And(Condition.UserNameStringMatch(_UserName, userName, true), Condition.Compare(_Deleted, since, CompareMode.GreaterOrEqual)));

		public int Delete(IEnumerable<Guid> uuids, string userName)
			=> Delete(Condition.And(Condition.Contains(_Uuid, uuids), Condition.UserNameStringMatch(_UserName, userName, true)));
	}

	public abstract class NotificationChildTable<TRow> : Table<TRow> where TRow : class, new()
	{
		protected NotificationChildTable(InMemoryDatabase database, string name) : base(database, name)
		{
			NotificationID = Column(nameof(NotificationID));
		}

		public TableColumn NotificationID { get; }

		public IEnumerable<TRow> Select(IEnumerable<int> notificationIds) => Select(Condition.Contains(NotificationID, notificationIds));
	}

	public class NotificationPropertyTable : NotificationChildTable<NotificationProperty>
	{
		public NotificationPropertyTable(InMemoryDatabase database) : base(database, "NotificationProperty")
		{ }
	}

	public class NotificationPartTable : NotificationChildTable<NotificationPart>
	{
		public NotificationPartTable(InMemoryDatabase database) : base(database, "NotificationPart")
		{
			PartUuid = Column(nameof(PartUuid));
		}

		public TableColumn PartUuid { get; }
	}

	public class NotificationCharacteristicTable : NotificationChildTable<NotificationCharacteristic>
	{
		public NotificationCharacteristicTable(InMemoryDatabase database) : base(database, "NotificationCharacteristic")
		{
			CharacteristicUuid = Column(nameof(CharacteristicUuid));
		}

		public TableColumn CharacteristicUuid { get; }
	}

	public class NotificationMeasurementTable : NotificationChildTable<NotificationMeasurement>
	{
		public NotificationMeasurementTable(InMemoryDatabase database) : base(database, "NotificationMeasurement")
		{
			MeasurementUuid = Column(nameof(MeasurementUuid));
		}

		public TableColumn MeasurementUuid { get; }
	}
}
