/*
 * Reads inspection plan parts and characteristics from a data service backend. Parts are looked up
 * by uuid in one streamed search. Characteristics are found by first resolving the part's path,
 * then searching below it with the given criteria and, when a name filter is set, filtering by
 * name in memory. Both methods materialize the stream into an array.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Paths;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	/// <summary>
	/// Adapter for IInspectionPlanService.
	/// </summary>
	public class InspectionPlanServiceAdapter : IInspectionPlanService
	{
		/// <summary>
		/// Shared empty result, returned when the part uuid resolves to no path.
		/// </summary>
		private static readonly InspectionPlanCharacteristic[] EmptyInspectionPlanCharacteristics = new InspectionPlanCharacteristic[0];

		private readonly IDataServiceBackend _DataServiceBackend;

		public InspectionPlanServiceAdapter(IDataServiceBackend dataServiceBackend)
		{
			_DataServiceBackend = dataServiceBackend ?? throw new ArgumentNullException(nameof(dataServiceBackend));
		}

		public IReadOnlyCollection<InspectionPlanPart> GetParts(Guid[] partUuids)
		{
			InspectionPlanSearchCriteria partSearchCriteria = ServiceAdapterHelper.CreatePartSearchCriteria(partUuids);

			// OfType keeps only parts, dropping any other entity type the search streams.
			return _DataServiceBackend.StreamedInspectionPlanSearch(partSearchCriteria)
				.OfType<InspectionPlanPart>()
				.ToArray();
		}

		public IReadOnlyCollection<InspectionPlanCharacteristic> GetCharacteristics(Guid partUuid, CharacteristicSearchCriteria characteristicSearchCriteria = null)
		{
			PathInformation pathInformation = ServiceAdapterHelper.GetPathForUuid(_DataServiceBackend, partUuid);
			// An unknown part yields an empty array rather than an exception.
			if (pathInformation == null)
				return EmptyInspectionPlanCharacteristics;

			InspectionPlanSearchCriteria inspectionPlanSearchCriteria = ServiceAdapterHelper.CreateCharacteristicSearchCriteria(pathInformation, characteristicSearchCriteria);

			var characteristics = _DataServiceBackend.StreamedInspectionPlanSearch(inspectionPlanSearchCriteria)
				.OfType<InspectionPlanCharacteristic>();

			// The filter runs after the backend search, so the backend may stream characteristics
			// that are discarded here; the null-conditional lets null criteria skip it.
			if (!string.IsNullOrEmpty(characteristicSearchCriteria?.NameFilter))
			{
				var nameFilter = new NameFilter(characteristicSearchCriteria.NameFilter);
				characteristics = characteristics.Where(c => nameFilter.Matches(c.Path.Name));
			}

			return characteristics.ToArray();
		}
	}
}
