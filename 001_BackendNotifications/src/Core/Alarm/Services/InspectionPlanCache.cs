using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	/// <summary>
	/// Caches inspection plan parts and characteristics per user.
	/// </summary>
	public sealed class InspectionPlanCache
	{
		/// <summary>
		/// Null until the first Invalidate and again after Reset. The controller treats null as a
		/// reason to invalidate.
		/// </summary>
		public DateTime? InspectionPlanTimestamp { get; private set; }
		public DateTime? SecurityTimestamp { get; private set; }

		/// <summary>
		/// Keys include the username, so the same part is cached once per user and a lookup never
		/// returns another user's entry.
		/// </summary>
		private readonly LruCache<CharacteristicKey, IReadOnlyCollection<InspectionPlanCharacteristic>> _CharacteristicCache = new LruCache<CharacteristicKey, IReadOnlyCollection<InspectionPlanCharacteristic>>(1000, 1500, true);
		private readonly LruCache<PartKey, InspectionPlanPart> _PartCache = new LruCache<PartKey, InspectionPlanPart>(1000, 1500, true);

		/// <summary>
		/// Tries to find a collection of characteristics in the cache.
		/// </summary>
		/// <param name="username">The session user.</param>
		/// <param name="partUuid">The uuid of the parts the characteristics belong to.</param>
		/// <param name="searchCriteria">The search criteria used to obtain the result.</param>
		/// <param name="result">The cached collection; null if not found.</param>
		/// <returns>True, if the collection of characteristics was found in the cache; otherwise False.</returns>
		public bool TryGetCharacteristics(string username, Guid partUuid, CharacteristicSearchCriteria searchCriteria, out IReadOnlyCollection<InspectionPlanCharacteristic> result)
		{
			var key = new CharacteristicKey(username, searchCriteria, partUuid);

			return _CharacteristicCache.TryGetValue(key, out result);
		}

		/// <summary>
		/// Tries to find a <see cref="InspectionPlanPart"/> in the cache.
		/// </summary>
		/// <param name="username">The session user.</param>
		/// <param name="partUuid">The uuid of the part to find.</param>
		/// <param name="result">The cached part, null if not found.</param>
		/// <returns>True, if the part was present in the cache, otherwise False.</returns>
		public bool TryGetPart(string username, Guid partUuid, out InspectionPlanPart result)
		{
			var key = new PartKey(username, partUuid);

			return _PartCache.TryGetValue(key, out result);
		}

		/// <summary>
		/// Invalidates all cache entries
		/// </summary>
		/// <param name="inspectionPlanTimestamp">The last change timestamp of the inspection plan.</param>
		/// <param name="securityTimestamp">The last change timestamp of the security settings.</param>
		public void Invalidate(DateTime inspectionPlanTimestamp, DateTime securityTimestamp)
		{
			// DateTime comparison ignores Kind. Requiring UTC here keeps the controller's later
			// comparisons against these stored values in one time base.
			if (inspectionPlanTimestamp.Kind != DateTimeKind.Utc)
				throw new ArgumentException("Timestamps must be UTC.", nameof(inspectionPlanTimestamp));
			if (securityTimestamp.Kind != DateTimeKind.Utc)
				throw new ArgumentException("Timestamps must be UTC.", nameof(securityTimestamp));

			// Entries are cleared before the new timestamps are stored.
			_PartCache.Clear();
			_CharacteristicCache.Clear();
			InspectionPlanTimestamp = inspectionPlanTimestamp;
			SecurityTimestamp = securityTimestamp;
		}

		/// <summary>
		/// Invalidates all cached data and resets the timestamps.
		/// This causes the next call to <see cref="InspectionPlanCacheController.RevalidateCaches"/>
		/// to invalidate the cache again with the timestamps from the database.
		/// </summary>
		public void Reset()
		{
			_PartCache.Clear();
			_CharacteristicCache.Clear();
			InspectionPlanTimestamp = null;
			SecurityTimestamp = null;
		}

		/// <summary>
		/// Adds a found collection of characteristics to the cache.
		/// </summary>
		/// <param name="username">The current user name.</param>
		/// <param name="partUuid">The uuid of the part the characteristics belongs to.</param>
		/// <param name="searchCriteria">The search criteria used to get the collection.</param>
		/// <param name="characteristics">The characteristics to cache.</param>
		public void AddCharacteristics(string username, Guid partUuid, CharacteristicSearchCriteria searchCriteria, IReadOnlyCollection<InspectionPlanCharacteristic> characteristics)
		{
			var key = new CharacteristicKey(username, searchCriteria, partUuid);
			_CharacteristicCache.Add(key, characteristics);
		}

		/// <summary>
		/// Adds a <see cref="InspectionPlanPart"/> to the cache.
		/// </summary>
		/// <param name="username">The session user.</param>
		/// <param name="part">The part to add.</param>
		public void AddPart(string username, InspectionPlanPart part)
		{
			// Throws NullReferenceException on a null part, since Uuid is read to build the key.
			var key = new PartKey(username, part.Uuid);
			_PartCache.Add(key, part);
		}

		private class CharacteristicKey : IEquatable<CharacteristicKey>
		{
			public CharacteristicKey(string username, CharacteristicSearchCriteria searchCriteria, Guid partUuid)
			{
				Username = username;
				SearchCriteria = searchCriteria;
				PartUuid = partUuid;
			}

			public string Username { get; }
			public CharacteristicSearchCriteria SearchCriteria { get; }
			public Guid PartUuid { get; }

			public bool Equals(CharacteristicKey other)
			{
				if (other == null)
					return false;

				// Criteria are compared with object.Equals. A different criteria instance only
				// hits the cache if CharacteristicSearchCriteria overrides Equals and GetHashCode.
				return Username == other.Username && Equals(SearchCriteria, other.SearchCriteria) && PartUuid.Equals(other.PartUuid);
			}

			public override bool Equals(object obj)
			{
				return obj is CharacteristicKey characteristicsKey && Equals(characteristicsKey);
			}

			public override int GetHashCode()
			{
				// Overflow wraps instead of throwing in checked builds. For example, 1009 * 9176 =
				// 9,258,584, and the next multiplication by 9176 exceeds int.MaxValue.
				unchecked
				{
					int hashCode = 1009;
					// A null username hashes to 0 and equals only another null username.
					hashCode = (hashCode * 9176) + (Username != null ? Username.GetHashCode() : 0);
					hashCode = (hashCode * 9176) + (SearchCriteria != null ? SearchCriteria.GetHashCode() : 0);
					hashCode = (hashCode * 9176) + PartUuid.GetHashCode();

					return hashCode;
				}
			}
		}

		/// <summary>
		/// Same equality and hash scheme as CharacteristicKey, without the criteria.
		/// </summary>
		private class PartKey : IEquatable<PartKey>
		{
			public PartKey(string username, Guid partUuid)
			{
				Username = username;
				PartUuid = partUuid;
			}

			public string Username { get; }
			public Guid PartUuid { get; }

			public override bool Equals(object obj)
			{
				return obj is PartKey partKey && Equals(partKey);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					int hash = 1009;
					hash = (9176 * hash) + (Username != null ? Username.GetHashCode() : 0);
					hash = (9176 * hash) + PartUuid.GetHashCode();
					return hash;
				}
			}

			public bool Equals(PartKey other)
			{
				if (other == null)
					return false;

				return Username == other.Username && PartUuid.Equals(other.PartUuid);
			}
		}
	}
}
