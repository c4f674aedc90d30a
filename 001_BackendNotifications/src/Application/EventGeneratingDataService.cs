/*
 * Wraps another data service backend so that every write that changes measurements or the
 * inspection plan also records business events in the same transaction. Reads, catalogue calls and
 * configuration calls go straight to the inner backend. Each event-producing write follows the
 * same steps: begin a transaction from the factory, call the inner backend, turn the update status
 * it returns into events, hand them to the repository, then commit. Because Commit is the last
 * step, it is reached only if both the backend call and the event storage return without throwing.
 * The static generators split a status into created, changed, deleted and renamed lists and group
 * each list by parent part uuid, so each part gets at most one event per kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Paths;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events;
using Zenlelio.WELVIREL.PiWeb.ORM;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application
{
    public class EventGeneratingDataService : IDataServiceBackend
    {
        /// <summary>
        /// Inner backend that does the real work; every public member of this class delegates to
        /// it.
        /// </summary>
        private readonly IDataServiceBackend _DataServiceBackend;
        /// <summary>
        /// Supplies the transaction that wraps the backend write and the event write together.
        /// </summary>
        private readonly ITransactionFactory _TransactionFactory;
        /// <summary>
        /// Receives the events generated from each write's update status.
        /// </summary>
        private readonly IBusinessEventRepository _BusinessEventRepository;

        /// <summary>
        /// All three dependencies are required; a null argument throws ArgumentNullException here
        /// instead of failing on first use.
        /// </summary>
        public EventGeneratingDataService(IDataServiceBackend dataServiceBackend, ITransactionFactory transactionFactory, IBusinessEventRepository businessEventRepository)
        {
            _DataServiceBackend = dataServiceBackend ?? throw new ArgumentNullException(nameof(dataServiceBackend));
            _TransactionFactory = transactionFactory ?? throw new ArgumentNullException(nameof(transactionFactory));
            _BusinessEventRepository = businessEventRepository ?? throw new ArgumentNullException(nameof(businessEventRepository));
        }

        /// <summary>
        /// Takes one timestamp for the whole status, so every event produced by a single data write
        /// carries the same creation time. Events are appended in a fixed order: created, then
        /// changed, then deleted. The generators are lazy iterators, but AddRange runs each of them
        /// fully into the list before it is returned.
        /// </summary>
        private static IEnumerable<IBusinessEvent> GenerateEventsFor(DataUpdateStatus dataUpdateStatus)
        {
            var creationTime = DateTime.UtcNow;
            var events = new List<IBusinessEvent>();
            events.AddRange(GenerateMeasurementCreatedEvents(dataUpdateStatus.InsertedMeasurements, creationTime));
            events.AddRange(GenerateMeasurementChangedEvents(dataUpdateStatus.UpdatedMeasurements, creationTime));
            events.AddRange(GenerateMeasurementDeletedEvents(dataUpdateStatus.DeletedMeasurements, creationTime));

            return events;
        }

        /// <summary>
        /// Inspection plan counterpart of the method above, using one shared timestamp. Renamed
        /// events come last, after created, changed and deleted.
        /// </summary>
        private static IEnumerable<IBusinessEvent> GenerateEventsFor(InspectionPlanUpdateStatus inspectionPlanUpdateStatus)
        {
            var creationTime = DateTime.UtcNow;
            var events = new List<IBusinessEvent>();
            events.AddRange(GenerateInspectionPlanCreatedEvents(inspectionPlanUpdateStatus.InsertedInspectionPlans, creationTime));
            events.AddRange(GenerateInspectionPlanChangedEvents(inspectionPlanUpdateStatus.UpdatedInspectionPlans, creationTime));
            events.AddRange(GenerateInspectionPlanDeletedEvents(inspectionPlanUpdateStatus.DeletedInspectionPlans, creationTime));
            events.AddRange(GenerateInspectionPlanRenamedEvents(inspectionPlanUpdateStatus.RenamedInspectionPlans, creationTime));
            return events;
        }

        /// <summary>
        /// Groups the inserted references by ParentPartUuid and yields one MeasurementsCreatedEvent
        /// per part, with that part's uuid as the instance id. Example: references (A, m1), (A,
        /// m2), (B, m3) give two events, A with [m1, m2] and B with [m3]. Duplicate uuids stay in
        /// the array. Empty input yields no events. The input is read only when the caller
        /// enumerates the result.
        /// </summary>
        private static IEnumerable<IBusinessEvent> GenerateMeasurementCreatedEvents(IEnumerable<MeasurementReference> insertedMeasurements, DateTime creationTime)
        {
            var measurementsGroupedByPart = insertedMeasurements.GroupBy(i => i.ParentPartUuid);
            foreach (var measurementsForOnePart in measurementsGroupedByPart)
            {
                var instanceId = measurementsForOnePart.Key;
                var measurementUuids = measurementsForOnePart.Select(m => m.MeasurementUuid).ToArray();

                yield return MeasurementsCreatedEvent.Create(creationTime, instanceId, measurementUuids);
            }
        }

        /// <summary>
        /// Same grouping as the creation case, one MeasurementsChangedEvent per parent part.
        /// </summary>
        private static IEnumerable<IBusinessEvent> GenerateMeasurementChangedEvents(IEnumerable<MeasurementReference> updatedMeasurements, DateTime creationTime)
        {
            var measurementsGroupedByPart = updatedMeasurements.GroupBy(i => i.ParentPartUuid);
            foreach (var measurementsForOnePart in measurementsGroupedByPart)
            {
                var instanceId = measurementsForOnePart.Key;
                var measurementUuids = measurementsForOnePart.Select(m => m.MeasurementUuid).ToArray();

                yield return MeasurementsChangedEvent.Create(creationTime, instanceId, measurementUuids);
            }
        }

        /// <summary>
        /// Unlike inserted or updated references, each deleted reference carries a collection of
        /// measurement uuids. The method returns at once when the list is empty. This is an
        /// iterator, so the Count check, and any exception from a null list, happens only on first
        /// enumeration.
        /// </summary>
        private static IEnumerable<IBusinessEvent> GenerateMeasurementDeletedEvents(IList<DeletedMeasurementReference> deletedMeasurements, DateTime creationTime)
        {
            if (deletedMeasurements.Count <= 0) yield break;
            var deletedMeasurementsGroupedByPart = deletedMeasurements.GroupBy(i => i.ParentPartUuid);
            foreach (var deletedMeasurementsForOnePart in deletedMeasurementsGroupedByPart)
            {
                var instanceId = deletedMeasurementsForOnePart.Key;
                // A set merges the uuids of all references for this part, so a uuid reported by
                // two references appears once in the event. Example: {m1, m2} and {m2, m3} give
                // three uuids. The array order follows the HashSet and not the input order.
                var measurements = new HashSet<Guid>();
                deletedMeasurementsForOnePart.ForEach(m =>
                {
                    measurements.UnionWith(m.MeasurementUuids);
                });
                yield return MeasurementsDeletedEvent.Create(creationTime, instanceId, measurements.ToArray());
            }
        }

        /// <summary>
        /// Within each part group, uuids are split by Type into parts and characteristics. Entries
        /// whose Type is neither Part nor Characteristic match neither filter and produce no event.
        /// A part group can yield up to two events, parts first. An empty side is skipped, so no
        /// event carries an empty array.
        /// </summary>
        private static IEnumerable<IBusinessEvent> GenerateInspectionPlanCreatedEvents(IEnumerable<InspectionPlanReference> insertedInspectionPlans, DateTime creationTime)
        {
            var inspectionPlansGroupedByPart = insertedInspectionPlans.GroupBy(i => i.ParentPartUuid);
            foreach (var inspectionPlansForOnePart in inspectionPlansGroupedByPart)
            {
                var instanceId = inspectionPlansForOnePart.Key;
                var parts = inspectionPlansForOnePart.Where(i => i.Type == InspectionPlanEntity.Part).Select(c => c.InspectionPlanUuid).ToArray();
                var characteristics = inspectionPlansForOnePart.Where(i => i.Type == InspectionPlanEntity.Characteristic).Select(c => c.InspectionPlanUuid).ToArray();

                if (parts.Length != 0)
                {
                    yield return PartCreatedEvent.Create(creationTime, instanceId, parts);
                }

                if (characteristics.Length != 0)
                {
                    yield return CharacteristicCreatedEvent.Create(creationTime, instanceId, characteristics);
                }
            }
        }

        /// <summary>
        /// Same split and ordering as the creation case, using the changed event types.
        /// </summary>
        private static IEnumerable<IBusinessEvent> GenerateInspectionPlanChangedEvents(IEnumerable<InspectionPlanReference> updatedInspectionPlans, DateTime creationTime)
        {
            var inspectionPlansGroupedByPart = updatedInspectionPlans.GroupBy(i => i.ParentPartUuid);
            foreach (var inspectionPlansForOnePart in inspectionPlansGroupedByPart)
            {
                var instanceId = inspectionPlansForOnePart.Key;
                var parts = inspectionPlansForOnePart.Where(i => i.Type == InspectionPlanEntity.Part).Select(c => c.InspectionPlanUuid).ToArray();
                var characteristics = inspectionPlansForOnePart.Where(i => i.Type == InspectionPlanEntity.Characteristic).Select(c => c.InspectionPlanUuid).ToArray();

                if (parts.Length != 0)
                {
                    yield return PartChangedEvent.Create(creationTime, instanceId, parts);
                }

                if (characteristics.Length != 0)
                {
                    yield return CharacteristicChangedEvent.Create(creationTime, instanceId, characteristics);
                }
            }
        }

        /// <summary>
        /// Splits deleted references with if/else rather than two filters, so every Type other than
        /// Part goes into the characteristic set. Sets remove duplicate uuids across references of
        /// one part. Example: Part {p1}, Characteristic {c1}, Characteristic {c1, c2} under one
        /// parent give PartDeletedEvent [p1] and then CharacteristicDeletedEvent [c1, c2]. An empty
        /// set produces no event.
        /// </summary>
        private static IEnumerable<IBusinessEvent> GenerateInspectionPlanDeletedEvents(IEnumerable<DeletedInspectionPlanReference> deletedInspectionPlanItems, DateTime creationTime)
        {
            var deletedReferencesGroupedByPart = deletedInspectionPlanItems.GroupBy(i => i.ParentPartUuid);
            foreach (var deletedReferenceForOnePart in deletedReferencesGroupedByPart)
            {
                var instanceId = deletedReferenceForOnePart.Key;
                var parts = new HashSet<Guid>();
				var characteristics = new HashSet<Guid>();
                foreach (var deletedInspection in deletedReferenceForOnePart)
                {
                    if (deletedInspection.Type == InspectionPlanEntity.Part)
                    {
                        parts.UnionWith(deletedInspection.InspectionPlanUuids);
                    }
                    else
                    {
                        characteristics.UnionWith(deletedInspection.InspectionPlanUuids);
                    }
                }

                if (parts.Count > 0)
                {
                    yield return PartDeletedEvent.Create(creationTime, instanceId, parts.ToArray());
                }

                if (characteristics.Count > 0)
                {
                    yield return CharacteristicDeletedEvent.Create(creationTime, instanceId, characteristics.ToArray());
                }

            }
        }

        /// <summary>
        /// Each rename pair first yields a renamed event carrying the old and new paths as
        /// roundtrip strings. Only the old entry's Type is checked, and any Type other than
        /// Characteristic is reported as a part rename. The method returns a filled list, not a
        /// lazy sequence, because the rename loop must run before the deletion and creation events
        /// are added.
        /// </summary>
        private static IEnumerable<IBusinessEvent> GenerateInspectionPlanRenamedEvents(IList<(InspectionPlanReference Old, InspectionPlanReference New)> renamedInspectionPlans, DateTime creationTime)
        {
            var events = new List<IBusinessEvent>();
            foreach (var inspectionPlanInformationCouple in renamedInspectionPlans)
            {
                var oldPath = PathHelper.PathInformation2RoundtripString(inspectionPlanInformationCouple.Old.InspectionPlanPath);
                var newPath = PathHelper.PathInformation2RoundtripString(inspectionPlanInformationCouple.New.InspectionPlanPath);
                if (inspectionPlanInformationCouple.Old.Type == InspectionPlanEntity.Characteristic)
                {
                    events.Add(CharacteristicRenamedEvent.Create(creationTime, oldPath, newPath));
                }
                else
                {
                    events.Add(PartRenamedEvent.Create(creationTime, oldPath, newPath));
                }
            }

            // Each rename is also reported as a deletion of the old uuid under its old parent and
            // a creation of the new reference under its new parent. Example: one characteristic
            // renamed under part P gives CharacteristicRenamedEvent, then
            // CharacteristicDeletedEvent for P with the old uuid, then CharacteristicCreatedEvent
            // for the new parent with the new uuid.
            var deletedInspectionPlans = renamedInspectionPlans.Select(i => new DeletedInspectionPlanReference(i.Old.ParentPartUuid, i.Old.Type, i.Old.InspectionPlanUuid));
            var insertedInspectionPlans = renamedInspectionPlans.Select(i => i.New);
            // The two Select projections are lazy and run here, when AddRange enumerates the
            // generators.
            events.AddRange(GenerateInspectionPlanDeletedEvents(deletedInspectionPlans, creationTime));
            events.AddRange(GenerateInspectionPlanCreatedEvents(insertedInspectionPlans, creationTime));
            return events;
        }

        /// <summary>
        /// Pass-through: no transaction is opened and no events are produced.
        /// </summary>
        public IEnumerable<Catalog> CatalogueSearch(CatalogueSearchCriteria searchCriteria)
        {
            return _DataServiceBackend.CatalogueSearch(searchCriteria);
        }

        /// <summary>
        /// Catalogue changes are passed through without a transaction and without events, even
        /// though they are writes.
        /// </summary>
        public CatalogueUpdateStatus CatalogueUpdate(CatalogueChanges changes)
        {
            return _DataServiceBackend.CatalogueUpdate(changes);
        }

        public bool CheckAttributeValue(ushort attributeKey, string value)
        {
            return _DataServiceBackend.CheckAttributeValue(attributeKey, value);
        }

        public Domain.Data.Configuration.Configuration ConfigurationSearch()
        {
            return _DataServiceBackend.ConfigurationSearch();
        }

        /// <summary>
        /// Configuration changes are likewise passed through with no transaction and no events.
        /// </summary>
        public void ConfigurationUpdate(ConfigurationUpdateChanges update)
        {
            _DataServiceBackend.ConfigurationUpdate(update);
        }

        /// <summary>
        /// Events are generated only when deleteMeasurements is true. When it is false, the inner
        /// delete still runs inside the transaction and is committed, but nothing goes to the
        /// repository.
        /// </summary>
        public DataUpdateStatus DataDelete(DataDeleteCriteria deleteCriteria, bool deleteMeasurements = true)
        {
            // The using block disposes the transaction on every exit path. Commit is reached only
            // after the backend call and, where it applies, the event write both return normally.
            using (var transaction = _TransactionFactory.BeginTransaction())
            {
                var dataUpdateStatus = _DataServiceBackend.DataDelete(deleteCriteria, deleteMeasurements);
                if (deleteMeasurements)
                    _BusinessEventRepository.CreateEvents(GenerateEventsFor(dataUpdateStatus));
                transaction.Commit();

                return dataUpdateStatus;
            }
        }

        /// <summary>
        /// Always records events, built from the inserted, updated and deleted measurement lists in
        /// the returned status.
        /// </summary>
        public DataUpdateStatus DataUpdate(DataChanges changes)
        {
            using (var transaction = _TransactionFactory.BeginTransaction())
            {
                var dataUpdateStatus = _DataServiceBackend.DataUpdate(changes);
                _BusinessEventRepository.CreateEvents(GenerateEventsFor(dataUpdateStatus));
                transaction.Commit();

                return dataUpdateStatus;
            }
        }

        /// <summary>
        /// Same conditional event step as DataDelete: events follow only when deleteMeasurements is
        /// true.
        /// </summary>
        public DataUpdateStatus DeleteByMeasurementUuids(Guid[] measurementUuids, bool deleteMeasurements = true)
        {
            using (var transaction = _TransactionFactory.BeginTransaction())
            {
                var dataUpdateStatus = _DataServiceBackend.DeleteByMeasurementUuids(measurementUuids, deleteMeasurements);
                if (deleteMeasurements)
                    _BusinessEventRepository.CreateEvents(GenerateEventsFor(dataUpdateStatus));
                transaction.Commit();

                return dataUpdateStatus;
            }
        }

        /// <summary>
        /// Both flags go unchanged to the inner backend. Events are recorded only when
        /// deleteMeasurements is true, whatever value deep has.
        /// </summary>
        public DataUpdateStatus DeleteBySearchCriteria(
            MeasurementSearchCondition deleteCondition,
            PathInformation[] partPaths,
            IEnumerable<Guid> partUuids,
            AggregationMeasurementSelection aggregationMeasurements,
            bool deleteMeasurements = true,
            MeasurementDeleteBehavior deep = MeasurementDeleteBehavior.Shallow)
        {
            using (var transaction = _TransactionFactory.BeginTransaction())
            {
                var dataUpdateStatus = _DataServiceBackend.DeleteBySearchCriteria(deleteCondition, partPaths, partUuids, aggregationMeasurements, deleteMeasurements, deep);
                if (deleteMeasurements)
                    _BusinessEventRepository.CreateEvents(GenerateEventsFor(dataUpdateStatus));
                transaction.Commit();

                return dataUpdateStatus;
            }
        }

        public string[] DistinctMeasurementAttributValueSearch(DistinctMeasurementAttributeValueSearchCriteria searchCriteria)
        {
            return _DataServiceBackend.DistinctMeasurementAttributValueSearch(searchCriteria);
        }

        /// <summary>
        /// Events come from the inspection plan status, so renames also produce deleted and created
        /// events.
        /// </summary>
        public InspectionPlanUpdateStatus InspectionPlanUpdate(InspectionPlanChanges changes)
        {
            using (var transaction = _TransactionFactory.BeginTransaction())
            {
                var inspectionPlanUpdateStatus = _DataServiceBackend.InspectionPlanUpdate(changes);
                _BusinessEventRepository.CreateEvents(GenerateEventsFor(inspectionPlanUpdateStatus));
                transaction.Commit();

                return inspectionPlanUpdateStatus;
            }
        }

        /// <summary>
        /// Clearing a part is treated as an inspection plan update: whatever the inner backend
        /// reports as deleted, changed or renamed becomes events before the commit.
        /// </summary>
        public InspectionPlanUpdateStatus InspectionPlanClearPart(SimplePart partToClear, IEnumerable<InspectionPlanClearPartKeepEntities> keepEntities)
        {
            using (var transaction = _TransactionFactory.BeginTransaction())
            {
                var inspectionPlanUpdateStatus = _DataServiceBackend.InspectionPlanClearPart(partToClear, keepEntities);
                _BusinessEventRepository.CreateEvents(GenerateEventsFor(inspectionPlanUpdateStatus));
                transaction.Commit();

                return inspectionPlanUpdateStatus;
            }
        }

        /// <summary>
        /// Pass-through with no transaction.
        /// </summary>
        public InterfaceVersionRange InterfaceInformation()
        {
            return _DataServiceBackend.InterfaceInformation();
        }

        /// <summary>
        /// Same steps as DataUpdate: the measurement status is turned into created, changed and
        /// deleted events inside one transaction.
        /// </summary>
        public DataUpdateStatus MeasurementUpdate(MeasurementChanges changes)
        {
            using (var transaction = _TransactionFactory.BeginTransaction())
            {
                var dataUpdateStatus = _DataServiceBackend.MeasurementUpdate(changes);
                _BusinessEventRepository.CreateEvents(GenerateEventsFor(dataUpdateStatus));
                transaction.Commit();

                return dataUpdateStatus;
            }
        }

        public ServiceInformation ServiceInformation()
        {
            return _DataServiceBackend.ServiceInformation();
        }

        /// <summary>
        /// The inner enumerable is returned as it is. Any enumeration happens after this method
        /// returns, outside any transaction opened here.
        /// </summary>
        public IEnumerable<DataMeasurement> StreamedDataSearch(DataSearchCriteria searchCriteria, DateTime? fromLastModified = null, DateTime? toLastModified = null, bool fetchCharacteristicInfo = true)
        {
            return _DataServiceBackend.StreamedDataSearch(searchCriteria, fromLastModified, toLastModified, fetchCharacteristicInfo);
        }

        public IEnumerable<InspectionPlanBase> StreamedInspectionPlanSearch(InspectionPlanSearchCriteria searchCriteria)
        {
            return _DataServiceBackend.StreamedInspectionPlanSearch(searchCriteria);
        }

        /// <summary>
        /// Forwards all filter, statistics and time-range arguments unchanged. No events and no
        /// transaction.
        /// </summary>
        public IEnumerable<KeyValuePair<int, SimpleMeasurement>> StreamedMeasurementSearch(MeasurementSearchCriteria searchCriteria, bool isDistinctSearch = false, MeasurementStatistics statistics = MeasurementStatistics.None, DateTime? fromLastModified = null, DateTime? toLastModified = null)
        {
            return _DataServiceBackend.StreamedMeasurementSearch(searchCriteria, isDistinctSearch, statistics, fromLastModified, toLastModified);
        }

        /// <summary>
        /// Read-only pass-through for the given part path.
        /// </summary>
        public VersioningInformation[] VersioningInformation(PathInformation partPath)
        {
            return _DataServiceBackend.VersioningInformation(partPath);
        }
    }
}
