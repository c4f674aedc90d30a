/*
 * Paging position made of an optional id to continue after and an optional maximum count.
 * SinglePageAllNotifications leaves both unset.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification
{
	public class NotificationsPageKey
	{
		public NotificationsPageKey(Guid? afterUuid, uint? limit)
		{
			AfterUuid = afterUuid;
			Limit = limit;
		}

		public Guid? AfterUuid { get; }

		public uint? Limit { get; }

		public static readonly NotificationsPageKey SinglePageAllNotifications = new NotificationsPageKey(null, null);
	}
}
