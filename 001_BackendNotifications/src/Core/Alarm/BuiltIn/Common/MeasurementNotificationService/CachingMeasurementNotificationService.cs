/*
 * Answers which notifications reference a set of measurements and a given characteristic, keeping
 * every notification it reads in a dictionary keyed by measurement and characteristic UUID pairs.
 * ReadNotifications splits the requested measurements into two groups: those already fetched are
 * answered from the dictionary, and new ones are queried from the underlying INotificationService
 * in batches of up to 1000 UUIDs. The query is narrowed to the configured characteristics by the
 * service when the list fits within Constants.MaxCharacteristicFiltersPerSqlStatement, and in
 * memory otherwise. Each fetched notification is then filed under every pair of a requested
 * measurement it references and one of its characteristics, so later calls for other
 * characteristics can also be served from memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification.Comparer;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.MeasurementNotificationService
{
   /// <summary>
   ///    A measurement notification service that caches notifications fetched by another service and returns cached
   ///    notifications if possible.
   /// </summary>
   public class CachingMeasurementNotificationService : IMeasurementNotificationService
   {
      /// <summary>
      /// Maximum number of measurement UUIDs per query; for example, 2500 new measurements take
      /// three queries of 1000, 1000 and 500.
      /// </summary>
      private const int MeasurementsRestrictionBatchSize = 1000;

      /// <summary>
      /// Each set holds the notifications referencing one measurement and one characteristic; a
      /// missing key for a fetched measurement means it has none for that characteristic.
      /// </summary>
      private readonly Dictionary<CacheKey, HashSet<Notification.Notification>> _Cache
         = new Dictionary<CacheKey, HashSet<Notification.Notification>>();

      /// <summary>
      /// Null from the first constructor means no characteristic restriction; an empty list makes
      /// every fetch return nothing without calling the service.
      /// </summary>
      private readonly IReadOnlyList<Guid> _CharacteristicUuids;
      /// <summary>
      /// Every measurement passed through
      /// GetNotificationsContainingReferencedCharacteristicAndAddCacheEntries is recorded here,
      /// including ones without notifications, so ReadNotifications never queries it again and
      /// relies on the cache alone.
      /// </summary>
      private readonly List<Guid> _FetchedMeasurementUuids = new List<Guid>();

      private readonly INotificationService _NotificationService;

      /// <summary>
      ///    Initializes a new instance of the <see cref="CachingMeasurementNotificationService" /> class.
      /// </summary>
      /// <param name="notificationService">
      ///    The service from which to fetch notifications if they are not yet present in the cache. Must not be
      ///    <see langword="null" />.
      /// </param>
      /// <exception cref="ArgumentNullException">
      ///    <paramref name="notificationService" /> is <see langword="null" />.
      /// </exception>
      public CachingMeasurementNotificationService(INotificationService notificationService)
      {
         _NotificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
      }

      /// <summary>
      ///    Initializes a new instance of the <see cref="CachingMeasurementNotificationService" /> class that
      ///    is only able to handle the specified characteristics.<br />
      ///    Is potentially more efficient due to filtering in the underlying notification service.
      /// </summary>
      /// <param name="notificationService">
      ///    The service from which to fetch notifications if they are not yet present in the cache. Must not be
      ///    <see langword="null" />.
      /// </param>
      /// <param name="characteristicUuids">
      ///    The characteristics that should be handled by this service. Must not be <see langword="null" />.
      /// </param>
      /// <exception cref="ArgumentNullException">
      ///    <paramref name="notificationService" /> or <paramref name="characteristicUuids" /> is <see langword="null" />.
      /// </exception>
      public CachingMeasurementNotificationService(INotificationService notificationService,
         IEnumerable<Guid>             characteristicUuids)
      {
         _NotificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
         if (characteristicUuids == null)
         {
            throw new ArgumentNullException(nameof(characteristicUuids));
         }

         _CharacteristicUuids = new ReadOnlyList<Guid>(characteristicUuids);
      }

      private IEnumerable<Notification.Notification> FetchNotifications(ICollection<Guid> measurements,
         Guid                                                                             referencedCharacteristic)
      {
         // This early return skips the caching step, so with an empty characteristic list the
         // measurements are not recorded as fetched, and each later call reaches this point again.
         if (measurements.Count == 0 || _CharacteristicUuids?.Count == 0)
         {
            return Enumerable.Empty<Notification.Notification>();
         }

         var existingNotifications =
            FetchNotificationsReferencingAnyMeasurement(measurements);

         return GetNotificationsContainingReferencedCharacteristicAndAddCacheEntries(
            existingNotifications, referencedCharacteristic, measurements);
      }

      private IEnumerable<Notification.Notification> FetchNotificationsReferencingAnyMeasurement(
         ICollection<Guid> measurements)
      {
         // The identity comparer merges results across batches, so a notification referencing
         // measurements in two batches appears once.
         var notifications =
            new HashSet<Notification.Notification>(NotificationIdentityEqualityComparer.Default);
         // Steps the start index by the batch size (0, 1000, 2000 and so on) until it reaches the
         // collection's count.
         for (var i = 0; i < measurements.Count; i += MeasurementsRestrictionBatchSize)
         {
            notifications.UnionWith(FetchNotificationsReferencingAnyMeasurementInRange(measurements, i));
         }

         return notifications;
      }

      private IEnumerable<Notification.Notification> FetchNotificationsReferencingAnyMeasurementInRange(
         ICollection<Guid> measurements, int startIndex)
      {
         // The last batch takes whatever remains: with 2500 measurements and startIndex 2000, 2000
         // + 1000 >= 2500 gives count 500; otherwise count is a full 1000.
         var count = startIndex + MeasurementsRestrictionBatchSize >= measurements.Count
            ? measurements.Count - startIndex
            : MeasurementsRestrictionBatchSize;

         var batchUuids = measurements.GetRange(startIndex, count);

         var condition = NotificationService.NotificationFilter.NotificationCondition.Measurements
                                            .IsAnyIn(batchUuids);

         // Three cases: no restriction; a restriction short enough to send to the service as an
         // And with the measurement condition; or a longer one applied to the results in memory.
         if (_CharacteristicUuids == null)
         {
            return FetchNotificationsUnfilteredByCharacteristics(condition);
         }

         if (_CharacteristicUuids.Count <= Constants.MaxCharacteristicFiltersPerSqlStatement)
         {
            return FetchNotificationsFilteredByCharacteristics(condition, _CharacteristicUuids);
         }

         var notifications = FetchNotificationsUnfilteredByCharacteristics(condition);
         return FilterByCharacteristics(notifications, _CharacteristicUuids);
      }

      private IEnumerable<Notification.Notification> FetchNotificationsUnfilteredByCharacteristics(
         NotificationService.NotificationFilter.NotificationCondition condition)
      {
         return _NotificationService.ReadNotifications(condition);
      }

      private IEnumerable<Notification.Notification> FetchNotificationsFilteredByCharacteristics(
         NotificationService.NotificationFilter.NotificationCondition measurementCondition,
         IEnumerable<Guid>                                                          characteristicUuids)
      {
         var characteristicCondition =
            NotificationService.NotificationFilter.NotificationCondition.Characteristics.IsAnyIn(
               characteristicUuids);

         var combinedCondition =
            NotificationService.NotificationFilter.NotificationCondition.And(measurementCondition,
               characteristicCondition);

         return _NotificationService.ReadNotifications(combinedCondition);
      }

      private static IEnumerable<Notification.Notification> FilterByCharacteristics(
         IEnumerable<Notification.Notification> notifications, IReadOnlyList<Guid> characteristicUuids)
      {
         // Keeps notifications for which characteristicUuids.ContainsAny holds for their own
         // characteristic UUIDs, in place of a characteristic condition sent to the service.
         return notifications.Where(
            n => characteristicUuids.ContainsAny(n.CharacteristicUuids));
      }

      private IEnumerable<Notification.Notification> GetNotificationsContainingReferencedCharacteristicAndAddCacheEntries(
         IEnumerable<Notification.Notification> existingNotifications, Guid referencedCharacteristic,
         ICollection<Guid>                      measurements)
      {
         // A notification is added once per requested measurement it references whose
         // characteristics include the referenced one, so duplicates can occur; ReadNotifications
         // collapses them in its identity-comparing set.
         var returnValues = new List<Notification.Notification>();

         foreach (var n in existingNotifications)
         {
            // Only requested measurements get cache keys; other measurements a notification
            // references get none until they are themselves requested.
            foreach (var m in measurements.Intersect(n.MeasurementUuids))
            {
               // Keys are made for every characteristic of the notification, not only the
               // referenced one, so a later call for another characteristic of the same
               // measurement is answered from the cache.
               foreach (var c in n.CharacteristicUuids)
               {
                  if (c == referencedCharacteristic)
                  {
                     returnValues.Add(n);
                  }

                  var cacheKey = new CacheKey(m, c);
                  if (_Cache.TryGetValue(cacheKey, out var existingValues))
                  {
                     // measurement-characteristics uuid combination is already present in the cache and can be added to the value set.
                     existingValues.Add(n);
                  }
                  else
                  {
                     // measurement-characteristics uuid combination is not yet present. A new cache entry must be created.
                     _Cache[cacheKey] =
                        new HashSet<Notification.Notification>(
                           new Notification.Notification[] { n });
                  }
               }
            }
         }

         // Recorded after caching, so when ReadNotifications later finds these measurements here,
         // the cache already holds every key they can get.
         _FetchedMeasurementUuids.AddRange(measurements);

         return returnValues;
      }

      /// <inheritdoc />
      public IEnumerable<Notification.Notification> ReadNotifications(
         IEnumerable<Guid> referencedMeasurements, Guid referencedCharacteristic)
      {
         if (referencedMeasurements == null)
         {
            throw new ArgumentNullException(nameof(referencedMeasurements));
         }

         // Identity comparison merges the same notification, reached through both cache and fetch
         // or through several measurements, into one element.
         var notifications =
            new HashSet<Notification.Notification>(NotificationIdentityEqualityComparer.Default);
         // A set, so a measurement listed twice is fetched once.
         var measurementUuids = new HashSet<Guid>();

         // Each measurement either joins the set to fetch or, if fetched before, is looked up in
         // the cache for the referenced characteristic; a missing key adds nothing.
         foreach (var measurement in referencedMeasurements)
         {
            if (!_FetchedMeasurementUuids.Contains(measurement))
            {
               measurementUuids.Add(measurement);
            }
            else
            {
               // measurement has already been fetched, search for notifications in cache.
               if (_Cache.TryGetValue(new CacheKey(measurement, referencedCharacteristic),
                      out var existingValues))
               {
                  // entry is already present in cache.
                  notifications.UnionWith(existingValues);
               }
            }
         }

         if (measurementUuids.Count > 0)
         {
            // add notifications fetched from the underlying service to a union.
            notifications.UnionWith(
               FetchNotifications(measurementUuids, referencedCharacteristic));
         }

         return notifications;
      }

      /// <summary>
      /// Value-equal pair of measurement and characteristic UUIDs, used as the dictionary key.
      /// </summary>
      private class CacheKey : IEquatable<CacheKey>
      {
         public CacheKey(Guid measurementUuid, Guid characteristicUuid)
         {
            MeasurementUuid = measurementUuid;
            CharacteristicUuid = characteristicUuid;
         }

         public Guid MeasurementUuid
         {
            get;
         }

         public Guid CharacteristicUuid
         {
            get;
         }

         public bool Equals(CacheKey other)
         {
            if (ReferenceEquals(null, other))
            {
               return false;
            }

            if (ReferenceEquals(this, other))
            {
               return true;
            }

            return MeasurementUuid.Equals(other.MeasurementUuid) &&
                   CharacteristicUuid.Equals(other.CharacteristicUuid);
         }

         public override bool Equals(object obj)
         {
            if (ReferenceEquals(null, obj))
            {
               return false;
            }

            if (ReferenceEquals(this, obj))
            {
               return true;
            }

            // The exact type check makes an instance of a derived type unequal to a CacheKey even
            // when the UUIDs match.
            return obj.GetType() == GetType() && Equals((CacheKey)obj);
         }

         public override int GetHashCode()
         {
            unchecked
            {
               // Multiplying by 397 before the XOR stops (a, b) and (b, a) from hashing alike by
               // symmetry; unchecked lets the product wrap instead of throwing in a checked
               // context.
               return (MeasurementUuid.GetHashCode() * 397) ^ CharacteristicUuid.GetHashCode();
            }
         }

         /// <summary>
         /// The static object.Equals handles null on either side before calling the overridden
         /// Equals, so comparing with null does not throw.
         /// </summary>
         public static bool operator ==(CacheKey left, CacheKey right)
         {
            return Equals(left, right);
         }

         public static bool operator !=(CacheKey left, CacheKey right)
         {
            return !Equals(left, right);
         }
      }
   }
}
