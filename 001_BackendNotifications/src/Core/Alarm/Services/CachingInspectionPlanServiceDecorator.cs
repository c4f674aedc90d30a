/*
 * Answers part and characteristic lookups from a shared InspectionPlanCache keyed by user, falling
 * back to the wrapped service on a miss and storing what it returns. GetParts serves from the
 * cache only when every requested part is cached, and a single miss sends the whole uuid array to
 * the base service. Characteristics are cached as one collection per user, part and search
 * criteria.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	/// <summary>
	/// Caching decorator for IInspectionPlanService.
	/// </summary>
	public class CachingInspectionPlanServiceDecorator : IInspectionPlanService
	{
		private readonly IInspectionPlanService _BaseService;
		private readonly InspectionPlanCache _Cache;
		private readonly string _Username;

		public CachingInspectionPlanServiceDecorator(IInspectionPlanService baseService, InspectionPlanCache cache, string username)
		{
			_BaseService = baseService ?? throw new ArgumentNullException(nameof(baseService));
			_Cache = cache ?? throw new ArgumentNullException(nameof(cache));
			_Username = username;
		}

		/// <summary>
		/// Stops at the first miss, leaving results partial, which the caller then discards; an
		/// empty uuid array counts as a full hit and yields an empty list.
		/// </summary>
		private bool TryGetCachedParts(Guid[] partUuids, out List<InspectionPlanPart> results)
		{
			results = new List<InspectionPlanPart>();
			foreach (Guid partUuid in partUuids)
			{
				if (!_Cache.TryGetPart(_Username, partUuid, out InspectionPlanPart part))
					return false;

				results.Add(part);
			}

			return true;
		}

		public IReadOnlyCollection<InspectionPlanPart> GetParts(Guid[] partUuids)
		{
			if (partUuids == null)
				throw new ArgumentNullException(nameof(partUuids));

			if (TryGetCachedParts(partUuids, out List<InspectionPlanPart> cachedParts))
				return cachedParts;

			// Each returned part is cached under its own Uuid; uuids the base service does not
			// return are not cached, so they miss again next time.
			IReadOnlyCollection<InspectionPlanPart> parts = _BaseService.GetParts(partUuids);
			foreach (InspectionPlanPart part in parts)
				_Cache.AddPart(_Username, part);

			return parts;
		}

		public IReadOnlyCollection<InspectionPlanCharacteristic> GetCharacteristics(Guid partUuid, CharacteristicSearchCriteria characteristicSearchCriteria = null)
		{
			if (_Cache.TryGetCharacteristics(_Username, partUuid, characteristicSearchCriteria, out IReadOnlyCollection<InspectionPlanCharacteristic> cachedCharacteristics))
				return cachedCharacteristics;

			IReadOnlyCollection<InspectionPlanCharacteristic> characteristics = _BaseService.GetCharacteristics(partUuid, characteristicSearchCriteria);
			// The result is stored even when it is empty.
			_Cache.AddCharacteristics(_Username, partUuid, characteristicSearchCriteria, characteristics);

			return characteristics;
		}
	}
}
