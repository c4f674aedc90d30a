/*
 * Plain data carriers for reading notifications, setting their three flags and paging through
 * lists; they hold no logic.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService
{
	public class NotificationGetViewModel
	{
		public Guid Uuid { get; set; }

		public DateTimeOffset Created { get; set; }

		public DateTimeOffset SyncTimestamp { get; set; }

		public Guid AlarmRuleUuid { get; set; }

		public string Type { get; set; }

		public string Subject { get; set; }

		public string Message { get; set; }

		public string Source { get; set; }

		/// <summary>
		/// Priority travels as text here, while PriorityCondition compares the
		/// AlarmService.Priority enum.
		/// </summary>
		public string Priority { get; set; }

		public Guid[] PartUuids { get; set; }

		public Guid[] CharacteristicUuids { get; set; }

		public Guid[] MeasurementUuids { get; set; }

		public NotificationPropertyGetViewModel[] Properties { get; set; }

		public bool IsRead { get; set; }

		public bool IsMarked { get; set; }

		public bool IsChanged { get; set; }
	}

	public class NotificationPropertyGetViewModel
	{
		public string Key { get; set; }

		public string DataType { get; set; }

		/// <summary>
		/// An untyped object; DataType names its kind as text.
		/// </summary>
		public object Value { get; set; }
	}

	public class NotificationPutViewModel
	{
		public bool IsRead { get; set; }

		public bool IsMarked { get; set; }

		public bool IsChanged { get; set; }
	}

	/// <summary>
	/// Both members are nullable, so null stands for a value the caller did not give.
	/// </summary>
	public class NotificationsPageKey
	{
		public Guid? AfterUuid { get; set; }

		public uint? Limit { get; set; }
	}
}
