using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent
{
    /// <summary>
    ///     Extensions for business Events
    /// </summary>
    public static class BusinessEventExtensions
    {
        /// <summary>
        ///     Gets the part UUID if any exist. If no part uuid properties are included it returns null.
        /// </summary>
        /// <param name="businessEvent"></param>
        /// <returns></returns>
        public static Guid? GetPartUuid(this IBusinessEvent businessEvent)
        {
            if (businessEvent == null) return null;
            foreach (BusinessEventProperty businessEventProperty in businessEvent.Properties)
            {
                // The key must match PropertyDefinitions.ParentPartUuid. The first matching
                // property wins, and a non-Guid value makes the cast throw.
                if (businessEventProperty.Key == "parentPartUuid") return (Guid)businessEventProperty.Value;
            }

            return null;
        }


        /// <summary>
        /// Shared by every empty result, so no array is allocated per call.
        /// </summary>
        private static readonly Guid[] EmptyUuidList = new Guid[0];

        /// <summary>
        ///     Retrieves the measurement UUIDS configured within the event properties. If no measurement uuids properties are included it returns an empty list.
        /// </summary>
        /// <param name="businessEvent"></param>
        /// <returns></returns>
        public static Guid[] GetMeasurementUuids(this IBusinessEvent businessEvent)
        {
            return GetUuids(businessEvent, "measurementUuids");
        }

        /// <summary>
        ///     Retrieves the characteristic UUIDS configured within the event properties. If no characteristic uuids properties are included it returns an empty list.
        /// </summary>
        /// <param name="businessEvent"></param>
        /// <returns></returns>
        public static Guid[] GetCharacteristicUuids(this IBusinessEvent businessEvent)
        {
            return GetUuids(businessEvent, "characteristicUuids");
        }

        /// <summary>
        ///     Retrieves the part UUIDS configured within the event properties. If no part uuids properties are included it returns an empty list.
        /// </summary>
        /// <param name="businessEvent"></param>
        /// <returns></returns>
        public static Guid[] GetPartUuids(this IBusinessEvent businessEvent)
        {
            return GetUuids(businessEvent, "partUuids");
        }


        private static Guid[] GetUuids(IBusinessEvent businessEvent, string propertyName)
        {
            // A null event or a missing key gives the empty array. A key that is present with a
            // null value is returned as null.
            if (businessEvent == null) return EmptyUuidList;
            foreach (var businessEventProperty in businessEvent.Properties)
            {
                if (businessEventProperty.Key == propertyName) return (Guid[])businessEventProperty.Value;
            }

            return EmptyUuidList;
        }
    }
}
