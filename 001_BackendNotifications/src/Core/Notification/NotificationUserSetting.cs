/*
 * Plain settings record tying a user name and category to a notification type.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification
{
	public class NotificationUserSetting
	{
		public string Category { get; set; }

		public string UserName { get; set; }

		public NotificationType NotificationType { get; set; }
	}
}
