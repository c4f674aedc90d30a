/*
 * Decides whether two notifications carry the same content, leaving out identity and per-user
 * status. Scalar fields are compared with object.Equals and the three id collections through
 * SetCompareUtils. Properties go through an injectable property comparer, which defaults to
 * NotificationPropertyComparer.Default.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification.Comparer;
using Zenlelio.WELVIREL.PiWeb.Common.Comparer;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification.Comparer
{
	public class NotificationContentEqualityComparer : System.Collections.Generic.IEqualityComparer<Core.Notification.Notification>
	{
		private const int Seed = 1009;
		private const int Multiplier = 9176;

		public static readonly NotificationContentEqualityComparer Default = new NotificationContentEqualityComparer();

		private readonly System.Collections.Generic.IEqualityComparer<NotificationProperty> _PropertyComparer;

		public NotificationContentEqualityComparer(System.Collections.Generic.IEqualityComparer<NotificationProperty> propertyComparer = null)
		{
			_PropertyComparer = propertyComparer ?? NotificationPropertyComparer.Default;
		}

		public bool Equals(Core.Notification.Notification x, Core.Notification.Notification y)
		{
			// Two nulls are equal. A single null never equals a notification.
			if (x == null || y == null)
			{
				return ReferenceEquals(x, y);
			}

			return Equals(x.AlarmRuleUuid, y.AlarmRuleUuid) &&
				Equals(x.Type, y.Type) &&
				Equals(x.Subject, y.Subject) &&
				Equals(x.Message, y.Message) &&
				Equals(x.Source, y.Source) &&
				Equals(x.Priority, y.Priority) &&
				SetCompareUtils.SetEquals(x.MeasurementUuids, y.MeasurementUuids) &&
				SetCompareUtils.SetEquals(x.PartUuids, y.PartUuids) &&
				SetCompareUtils.SetEquals(x.CharacteristicUuids, y.CharacteristicUuids) &&
				SetCompareUtils.SetEquals(x.Properties, y.Properties, _PropertyComparer);
		}

		public int GetHashCode(Core.Notification.Notification obj)
		{
			// The hash mixes only Type, AlarmRuleUuid, Priority and the three id collections, and
			// Equals checks all of these too. Equal notifications therefore still hash alike, even
			// though Subject, Message, Source and Properties are left out.
			var hashCode = Seed;

			// Overflow wraps instead of throwing. The first step alone gives 1009 * 9176 =
			// 9,258,584 before the Type hash is added, and the next multiplication already leaves
			// the int range.
			unchecked
			{
				hashCode = hashCode * Multiplier + (obj.Type != null ? obj.Type.GetHashCode() : 0);
				hashCode = hashCode * Multiplier + obj.AlarmRuleUuid.GetHashCode();
				hashCode = hashCode * Multiplier + (int)obj.Priority;
				hashCode = hashCode * Multiplier + SetCompareUtils.ComputeSetHashCode(obj.PartUuids);
				hashCode = hashCode * Multiplier + SetCompareUtils.ComputeSetHashCode(obj.CharacteristicUuids);
				hashCode = hashCode * Multiplier + SetCompareUtils.ComputeSetHashCode(obj.MeasurementUuids);
			}

			return hashCode;
		}
	}
}
