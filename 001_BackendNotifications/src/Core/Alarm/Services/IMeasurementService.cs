using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
    /// <summary>
    ///     Service for reading measurements.
    /// </summary>
    public interface IMeasurementService
    {
        /// <summary>
        ///     Gets all measurements.
        /// </summary>
        /// <param name="partUuid">UUID of the Part.</param>
        /// <param name="measurementSearchCriteria">
        ///     Selection criteria to search the measurements.
        /// </param>
        /// <returns>Returns all measurements.</returns>
        IReadOnlyCollection<SimpleMeasurement> GetMeasurements(
            Guid partUuid,
            MeasurementSearchCriteria measurementSearchCriteria = null
        );

        /// <summary>
        ///     Gets all measurements and values. Values can be filtered by
        ///     characteristic uuid.
        /// </summary>
        /// <param name="partUuid">UUID of the Part.</param>
        /// <param name="characteristicUuids">
        ///     UUIDs of the Characteristics to which the values belong.
        /// </param>
        /// <param name="measurementSearchCriteria">
        ///     Selection criteria to search the measurements.
        /// </param>
        /// <returns>Returns a collection of measurements and values.</returns>
        IReadOnlyCollection<DataMeasurement> GetMeasurementsWithValues(
            Guid partUuid,
            IEnumerable<Guid> characteristicUuids = null,
            MeasurementSearchCriteria measurementSearchCriteria = null
        );

        /// <summary>
        ///     Returns all measurements with values in a chosen interval. Values can
        ///     be filtered by characteristic uuid.
        /// </summary>
        /// <param name="partUuid">
        ///     The Part's Uuid.
        /// </param>
        /// <param name="from">
        ///     Lower bound of the time series.
        /// </param>
        /// <param name="to">
        ///     Upper bound of the time series.
        /// </param>
        /// <param name="characteristicUuids">
        ///     Characteristic's Uuids.
        /// </param>
        /// <param name="measurementSearchCriteria">
        ///     The measurement selection criteria.
        /// </param>
        /// <param name="overhangCount">
        ///     An optional additional count of measurements to be included before the Lower bound and after the Upper bound
        /// </param>
        IReadOnlyCollection<DataMeasurement> GetMeasurementsWithValuesFromRange(
            Guid partUuid,
            DateTimeOffset from,
            DateTimeOffset to,
            IEnumerable<Guid> characteristicUuids = null,
            MeasurementSearchCriteria measurementSearchCriteria = null,
            int overhangCount = 0
        );

        /// <summary>
        /// Returns the adjacent Measurements in a chosen direction.
        /// </summary>
        /// <param name="partUuid">
        ///     The Part's Uuid.
        /// </param>
        /// <param name="characteristicUuids">
        ///     Characteristic's Uuids.
        /// </param>
        /// <param name="measurementSearchCriteria">
        ///     The measurement selection criteria.
        /// </param>
        IReadOnlyList<DataMeasurement> GetAdjacentMeasurementsWithValues(
            Guid partUuid,
            DateTimeOffset referenceDate,
            SearchDirection searchDirection,
            uint numberOfMeasurements,
            IEnumerable<Guid> characteristicUuids = null,
            MeasurementSearchCriteria measurementSearchCriteria = null
        );
    }
}
