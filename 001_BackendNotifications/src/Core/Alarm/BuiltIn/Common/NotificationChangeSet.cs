/*
 * Holds the notifications to add, modify and delete as three lists, copying the inputs and
 * dropping nulls on construction. ApplyReplacements pairs each pending add with pending deletes:
 * content-equal pairs cancel out entirely. A pair the caller's predicate accepts becomes a
 * modification, in which the new notification takes over the old one's Uuid, read and mark state
 * and creation time. The add and delete lists are compacted afterwards, so the getters only ever
 * expose non-null entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification.Comparer;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;

public class NotificationChangeSet
{
	/// <summary>
	/// Mutable on purpose: ApplyReplacements nulls slots in these lists while matching and then
	/// rebuilds them.
	/// </summary>
	private List<Notification.Notification> _NotificationsToAdd;
	private List<Notification.Notification> _NotificationsToModify;
	private List<Notification.Notification> _NotificationsToDelete;

	public NotificationChangeSet(IEnumerable<Notification.Notification> notificationsToAdd,
		IEnumerable<Notification.Notification> notificationsToModify,
		IEnumerable<Notification.Notification> notificationsToDelete)
	{
		if (notificationsToAdd == null)
		{
			throw new ArgumentNullException(nameof(notificationsToAdd));
		}

		if (notificationsToModify == null)
		{
			throw new ArgumentNullException(nameof(notificationsToModify));
		}

		if (notificationsToDelete == null)
		{
			throw new ArgumentNullException(nameof(notificationsToDelete));
		}

		// ToList gives fresh lists, so the later nulling and appending never touch the caller's
		// sequences.
		_NotificationsToAdd = notificationsToAdd.FilterNull().ToList();
		_NotificationsToModify = notificationsToModify.FilterNull().ToList();
		_NotificationsToDelete = notificationsToDelete.FilterNull().ToList();
	}

	public IEnumerable<Notification.Notification> NotificationsToAdd => _NotificationsToAdd;

	public IEnumerable<Notification.Notification> NotificationsToModify => _NotificationsToModify;

	public IEnumerable<Notification.Notification> NotificationsToDelete => _NotificationsToDelete;

	/// <summary>
	/// Example: adds [A1, B1] and deletes [A0, C0], with A1 content-equal to A0 and
	/// isReplacement(B1, C0) true. A1 and A0 both vanish, B1 takes C0's Uuid and states and moves
	/// to modify, and both lists end empty.
	/// </summary>
	public void ApplyReplacements(
		Func<Notification.Notification, Notification.Notification, bool> isReplacement)
	{
		// Each add gets two passes, exact content first, so a content duplicate is cancelled
		// before the predicate could pair it as a replacement.
		for (var i = 0; i < _NotificationsToAdd.Count; i++)
		{
			for (var j = 0; j < _NotificationsToDelete.Count; j++)
			{
				var notificationToAdd = _NotificationsToAdd[i];
				// Once this add's slot is cleared it has been paired with one delete, so the scan
				// of deletes stops.
				if (notificationToAdd == null)
				{
					break;
				}

				var notificationToDelete = _NotificationsToDelete[j];
				// A null slot is a delete already consumed by an earlier add; each delete pairs
				// with at most one add.
				if (notificationToDelete == null)
				{
					continue;
				}

				if (NotificationContentEqualityComparer.Default.Equals(notificationToAdd, notificationToDelete))
				{
					// Slots are nulled rather than removed so the indices i and j stay valid while
					// both lists are walked.
					_NotificationsToAdd[i] = null;
					_NotificationsToDelete[j] = null;

					continue;
				}
			}

			for (var j = 0; j < _NotificationsToDelete.Count; j++)
			{
				var notificationToAdd = _NotificationsToAdd[i];
				if (notificationToAdd == null)
				{
					break;
				}

				var notificationToDelete = _NotificationsToDelete[j];
				if (notificationToDelete == null)
				{
					continue;
				}

				if (isReplacement(notificationToAdd, notificationToDelete))
				{
					UpdateNotificationState(notificationToAdd, notificationToDelete);
					_NotificationsToModify.Add(notificationToAdd);

					_NotificationsToAdd[i] = null;
					_NotificationsToDelete[j] = null;

					continue;
				}
			}
		}

		// Compaction drops the nulled slots; the modify list only received appends, so it needs no
		// compaction.
		_NotificationsToAdd = _NotificationsToAdd.FilterNull().ToList();
		_NotificationsToDelete = _NotificationsToDelete.FilterNull().ToList();
	}

	/// <summary>
	/// Copies identity and user state from the replaced notification, so the modification keeps the
	/// old Uuid, read and mark flags and original creation time.
	/// </summary>
	private static void UpdateNotificationState(Notification.Notification targetNotification,
		Notification.Notification sourceNotification)
	{
		targetNotification.Uuid = sourceNotification.Uuid;
		targetNotification.ReadState = sourceNotification.ReadState;
		targetNotification.MarkState = sourceNotification.MarkState;
		targetNotification.Created = sourceNotification.Created;
	}
}
