/*
 * Search criteria for characteristics with value equality: two instances are equal when the
 * filter, the name filter and the UUID list match, the list element by element and in order. A
 * null filter is replaced by the empty filter, so Equals and GetHashCode can use it without null
 * checks.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using System;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	/// <summary>
	/// Holds criteria for searching characteristics. Equal criteria find the same characteristics, so they share a cache entry.
	/// </summary>
	public class CharacteristicSearchCriteria : IEquatable<CharacteristicSearchCriteria>
	{
		public CharacteristicSearchCriteria(AttributeFilterConditions filter, string nameFilter, Guid[] uuidRestriction)
		{
			Filter = filter ?? AttributeFilterConditions.Empty;
			NameFilter = nameFilter;
			UuidRestriction = uuidRestriction;
		}

		public AttributeFilterConditions Filter { get; }
		public string NameFilter { get; }
		public Guid[] UuidRestriction { get; }

		public bool Equals(CharacteristicSearchCriteria other)
		{
			return other != null
				&& Filter.Equals(other.Filter)
				&& NameFilter == other.NameFilter
				&& (UuidRestriction ?? new Guid[0]).SequenceEqual(other.UuidRestriction ?? new Guid[0])
				&& (UuidRestriction == null) == (other.UuidRestriction == null);
		}

		public override bool Equals(object obj) => Equals(obj as CharacteristicSearchCriteria);

		public override int GetHashCode()
		{
			// Only the UUID count enters the hash: lists [a] and [b] hash alike and are told apart
			// by Equals; a null list contributes -1 and an empty one 0.
			return Filter.GetHashCode() ^ (NameFilter?.GetHashCode() ?? 0) ^ (UuidRestriction?.Length ?? -1);
		}
	}
}
