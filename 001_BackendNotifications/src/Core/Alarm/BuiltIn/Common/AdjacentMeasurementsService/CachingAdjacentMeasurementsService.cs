/*
 * Serves pages of measurements next to a reference time for one part. It fetches them from an
 * IMeasurementService and remembers each page, so a later request that starts at a time already
 * seen is answered from memory. A fetch in one direction fills two dictionaries keyed by
 * measurement time: forward slices of the page go into that direction's cache, and reversed slices
 * of the same page go into the opposite direction's cache. Each cached Entry keeps a reference to
 * the whole fetched list plus a start index and a direction. A third dictionary keyed by
 * measurement UUID collects every fetched measurement and also records failed single lookups as
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.AdjacentMeasurementsService
{
   internal class CachingAdjacentMeasurementsService : IAdjacentMeasurementsService
   {
      /// <summary>
      /// Maps a measurement time to the slice of a fetched page that starts at that measurement,
      /// for preceding requests; filled by preceding fetches and, reversed, by subsequent fetches.
      /// </summary>
      private readonly Dictionary<DateTimeOffset, Entry> _PrecedingCache = new Dictionary<DateTimeOffset, Entry>();
      /// <summary>
      /// Counterpart of _PrecedingCache for subsequent requests, filled by subsequent fetches and,
      /// reversed, by preceding fetches.
      /// </summary>
      private readonly Dictionary<DateTimeOffset, Entry> _SubsequentCache = new Dictionary<DateTimeOffset, Entry>();
      /// <summary>
      /// A null value marks a UUID the service did not resolve to exactly one measurement, so
      /// TryGetMeasurement answers false without asking again.
      /// </summary>
      private readonly Dictionary<Guid, DataMeasurement> _UuidCache = new Dictionary<Guid, DataMeasurement>();

      private readonly IMeasurementService _Service;
      /// <summary>
      /// Stays null when built by the first constructor, or when the second constructor gets more
      /// UUIDs than Constants.MaxCharacteristicFiltersPerSqlStatement; it is passed as is to every
      /// service call.
      /// </summary>
      private readonly ICollection<Guid>                           _CharacteristicUuids;
      private readonly AttributeFilterConditions                   _MeasurementAttributeFilterConditions;
      private readonly MeasurementSearchCriteria       _AdjacentMeasurementSearchCriteria;
      private readonly Guid                            _PartUuid;

      public CachingAdjacentMeasurementsService(IMeasurementService service, Guid partUuid,
         AttributeFilterConditions  measurementAttributeFilterConditions)
      {
         _Service = service ?? throw new ArgumentNullException(nameof(service));
         _PartUuid = partUuid;

         _MeasurementAttributeFilterConditions = measurementAttributeFilterConditions ?? throw new ArgumentNullException(nameof(measurementAttributeFilterConditions));
         // Adjacent searches use the attribute filter with an empty measurement UUID list, whereas
         // TryGetMeasurement builds its own criteria naming one UUID.
         _AdjacentMeasurementSearchCriteria = new MeasurementSearchCriteria(measurementAttributeFilterConditions, new Guid[0]);
      }

      public CachingAdjacentMeasurementsService(IMeasurementService service, Guid partUuid,
         AttributeFilterConditions  measurementAttributeFilterConditions, ICollection<Guid> characteristicUuids)
      {
         _Service = service ?? throw new ArgumentNullException(nameof(service));
         _PartUuid = partUuid;

         _MeasurementAttributeFilterConditions = measurementAttributeFilterConditions ?? throw new ArgumentNullException(nameof(measurementAttributeFilterConditions));
         _AdjacentMeasurementSearchCriteria = new MeasurementSearchCriteria(measurementAttributeFilterConditions, new Guid[0]);
         _CharacteristicUuids = characteristicUuids ?? throw new ArgumentNullException(nameof(characteristicUuids));

         // Too many characteristic UUIDs are dropped rather than sent, which leaves the field null
         // as with the first constructor.
         if (_CharacteristicUuids.Count > Constants.MaxCharacteristicFiltersPerSqlStatement)
         {
            _CharacteristicUuids = null;
         }
      }

      private List<DataMeasurement> FetchMeasurements(DateTimeOffset referenceDate,
         SearchDirection                                             searchDirection, int scanStepping,
         out bool                                                    isLastPage)
      {
         var measurements =
            _Service.GetAdjacentMeasurementsWithValues(_PartUuid, referenceDate, searchDirection, (uint)scanStepping,
               _CharacteristicUuids, _AdjacentMeasurementSearchCriteria);

         // A page shorter than requested ends the data: scanStepping 10 with 7 returned gives
         // true, while a full page of 10 gives false even if nothing follows.
         isLastPage = measurements.Count < scanStepping;

         // The page is cached forward for the searched direction with the real last-page flag, and
         // reversed for the opposite direction, where its flag is always false.
         switch (searchDirection)
         {
            case SearchDirection.Preceding:
               AddToCache(_PrecedingCache, measurements, scanStepping, false, isLastPage);
               AddToCache(_SubsequentCache, measurements, scanStepping, true, false);
               break;
            case SearchDirection.Subsequent:
               AddToCache(_SubsequentCache, measurements, scanStepping, false, isLastPage);
               AddToCache(_PrecedingCache, measurements, scanStepping, true, false);

               break;
            default:
               throw new ArgumentException(
                  $"Unsupported search direction: '{searchDirection}'.", nameof(searchDirection));
         }

         // Existing UUID entries, including null misses stored by TryGetMeasurement, are left
         // untouched.
         foreach (var m in measurements)
         {
            if (!_UuidCache.ContainsKey(m.Uuid))
            {
               _UuidCache[m.Uuid] = m;
            }
         }
         
         // Returns a new list, so callers cannot change the list that cached entries point into.
         return measurements.ToList();
      }

      /// <summary>
      /// Stores one Entry per time not yet cached, each pointing into the same values list with its
      /// own start index; a time already present keeps its first entry.
      /// </summary>
      private static void AddToCache(IDictionary<DateTimeOffset, Entry> cache,
         IReadOnlyList<DataMeasurement> values, int scanStepping, bool reverse, bool isLastPage)
      {
         // Pages of zero or one measurement are never cached, so such requests always go to the
         // service.
         if (values.Count < 2)
         {
            return;
         }

         if (reverse)
         {
            var firstValue = values[0];

            // Walks from the end: with times t1,t2,t3, scanStepping 3 and isLastPage false, t3
            // gets an entry yielding t3,t2,t1 and t2 one yielding t2,t1; t1 then matches the first
            // value's time at index 0 ≠ 2, and the walk returns without caching it.
            for (var i = values.Count - 1; i >= 0; i--)
            {
               var value = values[i];

               if (cache.ContainsKey(value.TimeOrCreationDate))
               {
                  continue;
               }

               // Index scanStepping - 1 is exempt, so on a full page the walk's first value is
               // cached even when every value shares the first value's time.
               if ( // don't do the following condition for the first time (otherwise we will reiterate the same amount of measurements)
                  value.TimeOrCreationDate == firstValue.TimeOrCreationDate &&
                  !isLastPage &&
                  i != scanStepping - 1)
               {
                  return;
               }

               var entry = new Entry(values, i, true, isLastPage);
               cache[value.TimeOrCreationDate] = entry;
            }
         }
         else
         {
            var lastValue = values[values.Count - 1];

            // Walks forward: with times t1,t2,t3, scanStepping 3 and isLastPage false, t1 and t2
            // get entries yielding t1..t3 and t2..t3; t3 then matches the last value's time at i >
            // 0, so the loop stops and t3 is left for a fresh fetch.
            for (var i = 0; i < values.Count; i++)
            {
               var value = values[i];

               if (cache.ContainsKey(value.TimeOrCreationDate))
               {
                  continue;
               }

               // Index 0 is exempt on a full page, so at least the first value is cached even when
               // all values share the last value's time; on a last page no value is held back.
               if ( // don't do the following condition for the first time (otherwise we will reiterate the same amount of measurements)
                  value.TimeOrCreationDate == lastValue.TimeOrCreationDate &&
                  !isLastPage &&
                  (i > 0 ||
                   values.Count < scanStepping))
               {
                  break;
               }

               // The entry keeps the whole list and index i, so a later lookup by this time yields
               // values[i] onward.
               var entry = new Entry(values, i, false, isLastPage);
               cache[value.TimeOrCreationDate] = entry;
            }
         }
      }

      public List<DataMeasurement> GetAdjacentMeasurements(DateTimeOffset referenceDate,
         SearchDirection                                                  searchDirection, int scanStepping,
         out bool                                                         isLastPage)
      {
         // Values below 2 become 2, e.g. 0 or 1 is fetched as 2; cache hits ignore the stepping
         // and return the whole stored slice, whatever its length.
         var reducedScanStepping = scanStepping < 2 ? 2 : scanStepping;

         switch (searchDirection)
         {
            case SearchDirection.Preceding:
               if (!_PrecedingCache.TryGetValue(referenceDate, out var precedingEntry))
               {
                  return FetchMeasurements(referenceDate, searchDirection, reducedScanStepping, out isLastPage);
               }

               // A hit reports the flag stored with the slice, which is always false for slices
               // built by reversing a fetch made in the other direction.
               isLastPage = precedingEntry.IsLastPage;
               return precedingEntry.GetMeasurements().ToList();

            case SearchDirection.Subsequent:
               if (!_SubsequentCache.TryGetValue(referenceDate, out var subsequentEntry))
               {
                  return FetchMeasurements(referenceDate, searchDirection, reducedScanStepping, out isLastPage);
               }

               isLastPage = subsequentEntry.IsLastPage;
               return subsequentEntry.GetMeasurements().ToList();

            default:
               throw new ArgumentException($"Unknown search direction: {searchDirection}");
         }
      }

      public bool TryGetMeasurement(Guid measurementUuid, out DataMeasurement measurement)
      {
         // A cached null gives false without a service call; a cached measurement, whether from
         // this method or from an adjacent fetch, gives true.
         if (_UuidCache.TryGetValue(measurementUuid, out measurement))
         {
            return measurement != null;
         }

         var searchCriteria = new MeasurementSearchCriteria(_MeasurementAttributeFilterConditions, new[]{measurementUuid});

         var measurements = _Service.GetMeasurementsWithValues(_PartUuid, _CharacteristicUuids, searchCriteria);
         // Zero or several matches are both treated as not found and cached as null.
         if (measurements.Count != 1)
         {
            _UuidCache[measurementUuid] = null;
            return false;
         }

         measurement = measurements.First();
         _UuidCache[measurementUuid] = measurement;
         return true;
      }

      /// <summary>
      /// A lazy view over a shared fetched page: forward entries yield from the start index to the
      /// end, and reversed ones from the start index back to index 0, both including the start
      /// value.
      /// </summary>
      private class Entry
      {
         private readonly IReadOnlyList<DataMeasurement> _AdjacentMeasurements;
         private readonly int                            _StartIndex;
         private readonly bool                           _IsReversed;

         public Entry(IReadOnlyList<DataMeasurement> adjacentMeasurements, int startIndex, bool isReversed, bool isLastPage)
         {
            _AdjacentMeasurements = adjacentMeasurements;
            _StartIndex = startIndex;
            _IsReversed = isReversed;
            IsLastPage = isLastPage;
         }

         public bool IsLastPage
         {
            get;
         }

         public IEnumerable<DataMeasurement> GetMeasurements()
         {
            if (_IsReversed)
            {
               for (var i = _StartIndex; i >= 0; i--)
               {
                  yield return _AdjacentMeasurements[i];
               }
            }
            else
            {
               for (var i = _StartIndex; i < _AdjacentMeasurements.Count; i++)
               {
                  yield return _AdjacentMeasurements[i];
               }
            }
         }
      }
   }
}
