/*
 * Holds what CreateContext gathers once per business event, which the status calculation, the
 * threshold check and the message builders then read. This includes the parsed configuration, the
 * part id and path, the matching characteristics by id, the tolerance settings, the catalogs and
 * both search criteria.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Paths;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.MeasurementStatus
{
	internal class MeasurementStatusContext
	{
		public MeasurementStatusAlarmRuleConfiguration Configuration { get; set; }
		public Guid PartUuid { get; set; }
		public PathInformation PartPath { get; set; }
		/// <summary>
		/// Null when the event had no part id. Process treats null or empty as meaning there is
		/// nothing to evaluate.
		/// </summary>
		public Dictionary<Guid, InspectionPlanCharacteristic> Characteristics { get; set; }
		public ToleranceLimitsConfiguration ToleranceLimitsConfiguration { get; set; }
		public Domain.Data.Catalogs.CatalogCollection Catalogs { get; set; }
		public IAlarmRule AlarmRule { get; set; }
		public CharacteristicSearchCriteria CharacteristicSearchCriteria { get; set; }
		public MeasurementSearchCriteria MeasurementSearchCriteria { get; set; }
	}
}
