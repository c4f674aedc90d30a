/*
 * Connects the alarm-rule runtime's data service interface to the backend data service. A
 * measurement lookup becomes a streamed data search limited to the given measurement uuids. A
 * characteristic lookup first resolves the part by uuid, then searches everything below that
 * part's path and keeps only the characteristics. Results are wrapped in Measurement and
 * InspectionPlanItem objects, and the only state is the backend reference given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.InspectionData;
using InspectionPlan = Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm
{
    /// <summary>
    ///     Internal 1:1 implementation of IAlarmDataService but conform to AlarmRuleDefinitionRuntime styleguide
    /// </summary>
    public class AlarmDataService : Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.IAlarmDataService
    {
        private readonly IDataServiceBackend _DataServiceBackend;

        /// <summary>
        ///     Injects the connection to the actual data service
        /// </summary>
        /// <param name="dataServiceBackend"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public AlarmDataService(IDataServiceBackend dataServiceBackend)
        {
            // A null backend fails here, at construction, rather than on the first query.
            _DataServiceBackend = dataServiceBackend ?? throw new ArgumentNullException(nameof(dataServiceBackend));
        }

        /// <summary>
        /// Resolves a single part by uuid. Single throws InvalidOperationException when the search
        /// yields no element or more than one, so an unknown part uuid surfaces as an exception,
        /// not as an empty characteristic list.
        /// </summary>
        private InspectionPlanBase GetPart(Guid partUuid)
        {
            var searchCriteria = new InspectionPlan.InspectionPlanSearchCriteria
            {
                RestrictToEntity = InspectionPlan.RestrictToEntityType.PartAndParentParts,
                RequestedCharacteristicAttributes = new AttributeSelector(AllAttributeSelection.AllAttributesReduced),
                UuidRestriction = new[] { partUuid }
            };
            return _DataServiceBackend.StreamedInspectionPlanSearch(searchCriteria).Single();
        }

        /// <inheritdoc />
        public IEnumerable<Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.InspectionData.IMeasurement> GetMeasurements(IEnumerable<Guid> measurementUuids)
        {
            // The uuids are copied into an array here, so the caller's sequence is enumerated
            // once, at call time.
            var searchCriteria = new DataSearchCriteria
            {
                MeasurementRestriction = measurementUuids.ToArray()
            };
            // Select is deferred, so each Measurement wrapper is built only as the caller
            // enumerates the result.
            return _DataServiceBackend.StreamedDataSearch(searchCriteria, null, null, true)
                .Select(dataMeasurement => new Measurement(dataMeasurement));
        }

        /// <inheritdoc />
        public IEnumerable<Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.InspectionData.IInspectionPlanItem> GetCharacteristics(Guid partUuid)
        {
            var currentPart = GetPart(partUuid);
            // Searches below the resolved part's path with the largest depth a ushort allows
            // (65535 levels) and asks for no characteristic attributes. OfType then drops every
            // entry that is not a characteristic, such as subparts.
            var inspectionPlanCharacteristics = _DataServiceBackend.StreamedInspectionPlanSearch(new InspectionPlan.InspectionPlanSearchCriteria
            {
                RestrictToEntity = InspectionPlan.RestrictToEntityType.Subparts,
                RequestedCharacteristicAttributes = new AttributeSelector(AllAttributeSelection.None),
                StartPath = currentPart.Path,
                Depth = ushort.MaxValue,
            }).OfType<InspectionPlanCharacteristic>();
            return inspectionPlanCharacteristics.Select(c => new InspectionPlanItem(c));
        }
    }
}
