/*
 * Compares notification properties by key, data type and value, and builds the hash from the same
 * three fields. The private constructor leaves Default as the only instance.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification.Comparer
{
	public class NotificationPropertyComparer : System.Collections.Generic.IEqualityComparer<NotificationProperty>
	{
		private const int Seed = 1009;
		private const int Multiplier = 9176;

		public static readonly NotificationPropertyComparer Default = new NotificationPropertyComparer();

		private NotificationPropertyComparer()
		{
		}

		public bool Equals(NotificationProperty x, NotificationProperty y)
		{
			if (x == null || y == null)
			{
				return ReferenceEquals(x, y);
			}

			// Value is compared with object.Equals, so the result rests on the runtime type's own
			// equality. An int 1 and a double 1.0 are unequal.
			return Equals(x.Key, y.Key) && Equals(x.DataType, y.DataType) && Equals(x.Value, y.Value);
		}

		public int GetHashCode(NotificationProperty obj)
		{
			var hashCode = Seed;

			unchecked
			{
				hashCode = hashCode * Multiplier + (obj.Key?.GetHashCode() ?? 0);
				hashCode = hashCode * Multiplier + obj.DataType.GetHashCode();
				hashCode = hashCode * Multiplier + (obj.Value?.GetHashCode() ?? 0);
			}

			return hashCode;
		}
	}
}
