/*
 * Writes a change set to an INotificationService, turning each modification into a delete of its
 * Uuid plus a create, with deletes first so re-created entries survive.
 */
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;

public static class NotificationServiceExtensions
{
	public static void ApplyChangeSet(this INotificationService notificationService,
		NotificationChangeSet changeSet)
	{
		notificationService.DeleteNotifications(changeSet.NotificationsToDelete
			.Concat(changeSet.NotificationsToModify)
			.Select(n => n.Uuid));

		notificationService.CreateNotifications(changeSet.NotificationsToAdd
			.Concat(changeSet.NotificationsToModify));
	}
}
