/*
 * Looks up measurements next to a reference date in a given search direction and reports through
 * isLastPage whether the last page was reached. It also fetches a single measurement by uuid,
 * returning false when none is found.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.AdjacentMeasurementsService;

internal interface IAdjacentMeasurementsService
{
    List<DataMeasurement> GetAdjacentMeasurements(
        DateTimeOffset referenceDate,
        SearchDirection searchDirection,
        int scanStepping,
        out bool isLastPage);

    /// <summary>
    ///     Returns a measurement (with metadata values).
    /// </summary>
    bool TryGetMeasurement(Guid measurementUuid, out DataMeasurement? measurement);
}
