using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter;

// ReSharper disable once CheckNamespace
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification
{
	public static class NotificationRepositoryExtensions
	{
		/// <summary>
		/// Wraps the notification in a one-element array and hands it to the batch create.
		/// </summary>
		public static void CreateNotification(this INotificationRepository notificationRepository, Notification notification, string userName)
		{
			notificationRepository.CreateNotifications(new[] { notification }, userName);
		}

		/// <summary>
		/// Get all notifications assigned to the part.
		/// </summary>
		/// <param name="notificationRepository">The notification repository.</param>
		/// <param name="partUuid">The part uuid</param>
		/// <param name="userName">The logged-in user name.</param>
		/// <param name="pageKey">The key for the most recently received notification, from which to start when returning the next page of notifications.</param>
		/// <returns>A collection of notifications.</returns>
		public static IEnumerable<Notification> GetNotificationsForPart(this INotificationRepository notificationRepository, Guid partUuid, string userName, NotificationsPageKey pageKey)
		{
			// The condition tests the notification's part uuid collection for partUuid; user
			// scoping and paging are left to the repository call.
			var condition = NotificationCondition.Parts.IsAnyEqualTo(partUuid);
			return notificationRepository.GetNotifications(condition, userName, pageKey);
		}
	}
}
