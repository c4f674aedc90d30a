/*
 * Reads inspection plan parts by uuid and the characteristics of one part; the characteristic
 * search criteria default to null and may be left out.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;

public interface IInspectionPlanService
{
    IReadOnlyCollection<InspectionPlanPart> GetParts(Guid[] partUuids);

    IReadOnlyCollection<InspectionPlanCharacteristic> GetCharacteristics(
        Guid partUuid,
        CharacteristicSearchCriteria characteristicSearchCriteria = null
    );
}
