/*
 * Plain holder for one user's read, mark and change state of a notification.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification
{
	public class NotificationUserStatus
	{
		public ReadState ReadState { get; set; }

		public MarkState MarkState { get; set; }

		public ChangeState ChangeState { get; set; }
	}
}
