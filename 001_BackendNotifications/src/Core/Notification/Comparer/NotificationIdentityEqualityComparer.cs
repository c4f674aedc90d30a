/*
 * Treats two notifications as the same when their Uuid values match, whatever their content or
 * status, and hashes the Uuid alone. Two nulls are equal. The private constructor leaves Default
 * as the only instance.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification.Comparer
{
	public class NotificationIdentityEqualityComparer : System.Collections.Generic.IEqualityComparer<Core.Notification.Notification>
	{
		public static readonly NotificationIdentityEqualityComparer Default = new NotificationIdentityEqualityComparer();

		private NotificationIdentityEqualityComparer()
		{
		}

		public bool Equals(Core.Notification.Notification x, Core.Notification.Notification y)
		{
			if (x == null || y == null)
			{
				return ReferenceEquals(x, y);
			}

			return Equals(x.Uuid, y.Uuid);
		}

		public int GetHashCode(Core.Notification.Notification obj)
		{
			return obj.Uuid.GetHashCode();
		}
	}
}
