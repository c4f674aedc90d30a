using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification
{
	/// <summary>
	/// A notificationRepository provides access to the notifications in a data connection for a user.
	/// </summary>
	public partial interface INotificationRepository
	{
		/// <summary>
		/// Adds and persists notifications to the group.
		/// </summary>
		/// <param name="notifications">A collection of notifications.</param>
		/// <param name="userName">The logged-in user name.</param>
		void CreateNotifications(IReadOnlyCollection<Notification> notifications, string userName);

		/// <summary>
		/// Change the notification if it has an existing UUID.
		/// </summary>
		/// <param name="notification">The notification to change.</param>
		/// <param name="userName">The logged-in user name.</param>
		void ChangeNotification(Notification notification, string userName);

		/// <summary>
		/// Updates the user specific read state on the provided notification uuids.
		/// </summary>
		/// <param name="notificationUuids">A collection of notification uuids whose status shall be updated.</param>
		/// <param name="userName">The logged-in user name.</param>
		/// <param name="readState">The state the notification shall be set to.</param>
		void UpdateReadState(IReadOnlyCollection<System.Guid> notificationUuids, string userName, ReadState readState);

		/// <summary>
		/// Updates the user specific mark state on the provided notification uuids.
		/// </summary>
		/// <param name="notificationUuids">A collection of notification uuids whose status shall be updated.</param>
		/// <param name="userName">The logged-in user name.</param>
		/// <param name="markState">The state the notification shall be set to.</param>
		void UpdateMarkState(IReadOnlyCollection<System.Guid> notificationUuids, string userName, MarkState markState);

		/// <summary>
		/// Updates the user specific change state on the provided notifications uuids.
		/// </summary>
		/// <param name="notificationUuids">A collection of notification uuids whose state shall be updated.</param>
		/// <param name="userName">The logged-in user name.</param>
		/// <param name="changeState">The state the notification shall be set to.</param>
		void UpdateChangeState(IReadOnlyCollection<System.Guid> notificationUuids, string userName, ChangeState changeState);

		/// <summary>
		/// Removes the specified notifications from the connection.
		/// </summary>
		/// <param name="notificationUuids">A collection of notification uuids that shall be removed from the connection.</param>
		/// <param name="userName">The logged-in user name.</param>
		void DeleteNotifications(IReadOnlyCollection<System.Guid> notificationUuids, string userName);

		/// <summary>
		/// Returns all notifications.
		/// </summary>
		/// <param name="notificationFilter">NotificationFilter</param>
		/// <param name="userName">The logged-in user name.</param>
		/// <param name="pageKey">The key for the most recently received notification, from which to start when returning the next page of notifications.</param>
		/// <returns>A collection of notifications.</returns>
		IEnumerable<Notification> GetNotifications(NotificationCondition notificationFilter, string userName, NotificationsPageKey pageKey);
	}
}
