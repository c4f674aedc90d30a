/*
 * Compares notifications only by status: creation and sync times plus the read, mark and change
 * states. Equals and GetHashCode use the same five fields, so equal values give equal hashes. The
 * private constructor leaves Default as the only instance.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification.Comparer
{
	public class NotificationStatusEqualityComparer : System.Collections.Generic.IEqualityComparer<Core.Notification.Notification>
	{
		private const int Seed = 1009;
		private const int Multiplier = 9176;

		public static readonly NotificationStatusEqualityComparer Default = new NotificationStatusEqualityComparer();

		private NotificationStatusEqualityComparer()
		{
		}

		public bool Equals(Core.Notification.Notification x, Core.Notification.Notification y)
		{
			if (x == null || y == null)
			{
				return ReferenceEquals(x, y);
			}

			return Equals(x.Created, y.Created) &&
					Equals(x.SyncTimestamp, y.SyncTimestamp) &&
					Equals(x.ReadState, y.ReadState) &&
					Equals(x.MarkState, y.MarkState) &&
					Equals(x.ChangeState, y.ChangeState);
		}

		public int GetHashCode(Core.Notification.Notification obj)
		{
			var hashCode = Seed;

			// Unchecked arithmetic lets the running hash wrap on overflow instead of throwing
			// OverflowException in a checked build.
			unchecked
			{
				hashCode = hashCode * Multiplier + obj.Created.GetHashCode();
				hashCode = hashCode * Multiplier + obj.SyncTimestamp.GetHashCode();
				hashCode = hashCode * Multiplier + obj.ReadState.GetHashCode();
				hashCode = hashCode * Multiplier + obj.MarkState.GetHashCode();
				hashCode = hashCode * Multiplier + obj.ChangeState.GetHashCode();
			}

			return hashCode;
		}
	}
}
