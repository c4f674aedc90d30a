// Stand-in for the server's data backend (Backend.Application.AppServices.DataService.DataService behind IDataServiceBackend): stores and searches in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Paths;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Extensions;
using DomainConfiguration = Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService
{
	public interface IDataServiceBackend
	{
		IEnumerable<Catalog> CatalogueSearch(CatalogueSearchCriteria searchCriteria);
		CatalogueUpdateStatus CatalogueUpdate(CatalogueChanges changes);
		bool CheckAttributeValue(ushort attributeKey, string value);
		DomainConfiguration ConfigurationSearch();
		void ConfigurationUpdate(ConfigurationUpdateChanges update);
		DataUpdateStatus DataDelete(DataDeleteCriteria deleteCriteria, bool deleteMeasurements = true);
		DataUpdateStatus DataUpdate(DataChanges changes);
		DataUpdateStatus DeleteByMeasurementUuids(Guid[] measurementUuids, bool deleteMeasurements = true);

		DataUpdateStatus DeleteBySearchCriteria(MeasurementSearchCondition deleteCondition, PathInformation[] partPaths, IEnumerable<Guid> partUuids, AggregationMeasurementSelection aggregationMeasurements,
			bool deleteMeasurements = true, MeasurementDeleteBehavior deep = MeasurementDeleteBehavior.Shallow);

		string[] DistinctMeasurementAttributValueSearch(DistinctMeasurementAttributeValueSearchCriteria searchCriteria);
		InspectionPlanUpdateStatus InspectionPlanUpdate(InspectionPlanChanges changes);
		InspectionPlanUpdateStatus InspectionPlanClearPart(SimplePart partToClear, IEnumerable<InspectionPlanClearPartKeepEntities> keepEntities);
		InterfaceVersionRange InterfaceInformation();
		DataUpdateStatus MeasurementUpdate(MeasurementChanges changes);
		ServiceInformation ServiceInformation();
		IEnumerable<DataMeasurement> StreamedDataSearch(DataSearchCriteria searchCriteria, DateTime? fromLastModified = null, DateTime? toLastModified = null, bool fetchCharacteristicInfo = true);
		IEnumerable<InspectionPlanBase> StreamedInspectionPlanSearch(InspectionPlanSearchCriteria searchCriteria);

		IEnumerable<KeyValuePair<int, SimpleMeasurement>> StreamedMeasurementSearch(MeasurementSearchCriteria searchCriteria, bool isDistinctSearch = false, MeasurementStatistics statistics = MeasurementStatistics.None,
			DateTime? fromLastModified = null, DateTime? toLastModified = null);

		VersioningInformation[] VersioningInformation(PathInformation partPath);
	}

	/// <summary>
	/// The data backend over the store of one database. Each write works on a copy of the store and puts it in place only when it succeeds,
	/// so a failed write changes nothing. Searches hand out copies. Security and statistics are not evaluated; measurements are never merged.
	/// </summary>
	public class DataService : IDataServiceBackend
	{
		private readonly IQdbDataContextConnection _Connection;
		private readonly DataStore.Holder _Holder;

		/// <param name="context">Not used; the callers pass null.</param>
		public DataService(IQdbDataContextConnection connection, SecurityContext securityContext, object context, ILog log, Timing timing, ISettingsServiceFactory settingsServiceFactory)
		{
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_Holder = DataStore.Of(connection.Database);
		}

		private T Read<T>(Func<DataStore, T> read)
		{
			lock (_Connection.Database.SyncRoot)
				return read(_Holder.Current);
		}

		private T Write<T>(Func<DataStore, T> write)
		{
			lock (_Connection.Database.SyncRoot)
			{
				var store = _Holder.Current.Copy();
				var result = write(store);
				_Holder.Current = store;
				return result;
			}
		}

		public ServiceInformation ServiceInformation() => Read(store => new ServiceInformation
		{
			Version = "1.0", SecurityEnabled = DatabaseSettings.Load(_Connection).SecurityMode == SecurityMode.Database,
			PartCount = store.PartCount, CharacteristicCount = store.Plan.Count - store.PartCount, MeasurementCount = store.Measurements.Count, ValueCount = store.ValueCount,
			InspectionPlanTimestamp = store.InspectionPlanTimestamp, MeasurementTimestamp = store.MeasurementTimestamp, ConfigurationTimestamp = store.ConfigurationTimestamp, CatalogTimestamp = store.CatalogTimestamp
		});

		public InterfaceVersionRange InterfaceInformation() => new InterfaceVersionRange { SupportedVersions = new[] { new Version(1, 0), new Version(1, 9) } };

		public DomainConfiguration ConfigurationSearch() => Read(store => store.Configuration.Clone());

		/// <summary>Deletes (with the values of the deleted attributes), inserts (a key is unique over all entities), then updates definitions.</summary>
		public void ConfigurationUpdate(ConfigurationUpdateChanges update) => Write(store =>
		{
			var configuration = store.Configuration;
			foreach (var entry in update.Delete.OrEmpty())
			{
				var key = entry.Definition.Key;
				configuration.SetDefinitions(entry.Entity, configuration.GetDefinitions(entry.Entity).Where(d => d.Key != key).ToArray());
				foreach (var item in store.Items(entry.Entity))
					item.Attributes = item.Attributes.OrEmpty().Where(a => a.Key != key).ToArray();
			}

			foreach (var entry in update.Insert.OrEmpty())
			{
				if (configuration.GetDefinition(entry.Definition.Key) != null)
					throw new InvalidOperationException($"An attribute with the key {entry.Definition.Key} exists already.");
				configuration.SetDefinitions(entry.Entity, configuration.GetDefinitions(entry.Entity).Append(entry.Definition.Clone()).ToArray());
			}

			foreach (var entry in update.Update.OrEmpty())
			{
				var key = entry.Definition.Key;
				var entity = configuration.GetTypeForKey(key) ?? throw new InvalidOperationException($"There is no attribute with the key {key}.");
				configuration.SetDefinitions(entity, configuration.GetDefinitions(entity).Where(d => d.Key != key || entity == entry.Entity).Select(d => d.Key == key ? entry.Definition.Clone() : d).ToArray());
				if (entity != entry.Entity)
					configuration.SetDefinitions(entry.Entity, configuration.GetDefinitions(entry.Entity).Append(entry.Definition.Clone()).ToArray());
			}

			store.ConfigurationTimestamp = DateTime.UtcNow;
			return 0;
		});

		public bool CheckAttributeValue(ushort attributeKey, string value) => Read(store =>
		{
			switch (store.Configuration.GetDefinition(attributeKey))
			{
				case CatalogAttributeDefinition catalog:
					return short.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var key) && store.Catalogs.GetValue(catalog.Catalog)?.CatalogEntries.Any(e => e.Key == key) == true;
				case AttributeDefinition definition when definition.Type == AttributeType.Integer:
					return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
				case AttributeDefinition definition when definition.Type == AttributeType.Float:
					return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
				case AttributeDefinition definition when definition.Type == AttributeType.DateTime:
					return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out _);
				case AttributeDefinition definition:
					return value != null && (definition.Length == 0 || value.Length <= definition.Length);
				default:
					return false;
			}
		});

		public IEnumerable<Catalog> CatalogueSearch(CatalogueSearchCriteria searchCriteria) => Read(store => store.Catalogs.Values
			.Where(c => DataStore.In(searchCriteria?.CatalogueRestriction, c.Uuid)).OrderBy(c => c.Name, StringComparer.Ordinal).Select(c => c.Clone()).ToList());

		public CatalogueUpdateStatus CatalogueUpdate(CatalogueChanges changes) => Write(store =>
		{
			var status = new CatalogueUpdateStatus();
			var catalogs = store.Catalogs;

			Catalog Existing(Guid uuid) => catalogs.GetValue(uuid) ?? throw new InvalidOperationException($"Catalog with uuid '{uuid}' doesn't exist!");

			foreach (var delete in changes.DeleteCatalogue.OrEmpty())
				catalogs.Remove(delete.Catalogue);
			foreach (var remove in changes.RemoveFromCatalogue.OrEmpty())
			{
				var keys = remove.CatalogEntries.OrEmpty().Select(e => e.Key).ToList();
				var catalog = Existing(remove.FromCatalogue);
				catalog.CatalogEntries = catalog.CatalogEntries.Where(e => !keys.Contains(e.Key)).ToArray();
			}

			foreach (var create in changes.CreateCatalogue.OrEmpty())
			{
				if (catalogs.ContainsKey(create.Catalog.Uuid))
					throw new InvalidOperationException($"Catalog with uuid '{create.Catalog.Uuid}' exists already!");
				catalogs[create.Catalog.Uuid] = new Catalog { Uuid = create.Catalog.Uuid, Name = create.Catalog.Name, ValidAttributes = (create.Attributes ?? create.Catalog.ValidAttributes).OrEmpty().ToArray() };
			}

			foreach (var update in changes.Update.OrEmpty())
			{
				foreach (var simple in update.Catalogs.OrEmpty())
					Existing(simple.Uuid).Name = simple.Name;
				foreach (var entries in update.CatalogueEntries.OrEmpty())
				{
					var catalog = Existing(entries.Catalogue);
					var changed = entries.CatalogEntries.OrEmpty().Select(e => e.Clone()).ToList();
					catalog.CatalogEntries = catalog.CatalogEntries.Where(e => changed.All(c => c.Key != e.Key)).Concat(changed).OrderBy(e => e.Key).ToArray();
				}
			}

			foreach (var update in changes.UpdateCatalogue.OrEmpty())
			{
				var catalog = Existing(update.Catalog.Uuid);
				catalog.Name = update.Catalog.Name;
				catalog.ValidAttributes = (update.Attributes ?? update.Catalog.ValidAttributes).OrEmpty().ToArray();
			}

			foreach (var append in changes.AppendToCatalogue.OrEmpty())
			{
				var catalog = Existing(append.ToCatalogue);
				var added = append.CatalogEntries.OrEmpty().Select(e => e.Clone()).ToList();
				if (added.Any(e => catalog.CatalogEntries.Any(c => c.Key == e.Key)))
					throw new InvalidOperationException($"The catalog '{catalog.Name}' has an entry with one of the keys {string.Join(", ", added.Select(e => e.Key))} already.");
				catalog.CatalogEntries = catalog.CatalogEntries.Concat(added).OrderBy(e => e.Key).ToArray();
			}

			store.CatalogTimestamp = DateTime.UtcNow;
			return status;
		});

		public IEnumerable<InspectionPlanBase> StreamedInspectionPlanSearch(InspectionPlanSearchCriteria searchCriteria) => Read(store =>
		{
			var start = searchCriteria.StartPath ?? PathInformation.Root;
			var uuids = searchCriteria.UuidRestriction;
			var items = store.Plan.Values.Where(e => e.Path.StartsWith(start) && (uuids.IsNullOrEmpty() ? e.Path.Count - start.Count <= searchCriteria.Depth : uuids.Contains(e.Uuid)));
			switch (searchCriteria.RestrictToEntitySpecified ? searchCriteria.RestrictToEntity : RestrictToEntityType.All)
			{
				case RestrictToEntityType.Parts:
					items = items.OfType<InspectionPlanPart>();
					break;
				case RestrictToEntityType.Characteristics:
					items = items.OfType<InspectionPlanCharacteristic>();
					break;
				case RestrictToEntityType.Subparts:
					items = items.Where(e => e.Path.Count > start.Count);
					break;
				case RestrictToEntityType.PartAndParentParts:
					items = items.OfType<InspectionPlanPart>().SelectMany(p => Enumerable.Range(1, p.Path.Count).Select(n => store.Find(p.Path.Take(n)))).OfType<InspectionPlanPart>().Distinct();
					break;
			}

			var condition = searchCriteria.SearchCondition;
			return items
				.Where(e => condition == null || e.EntityType != condition.Entity || condition.Condition?.Matches(e) != false)
				.OrderBy(e => e.Path.DisplayName, StringComparer.Ordinal)
				.Select(e =>
				{
					var selector = e is InspectionPlanCharacteristic ? searchCriteria.RequestedCharacteristicAttributes : searchCriteria.RequestedPartAttributes;

					InspectionPlanBase Selected(InspectionPlanBase version)
					{
						var copy = version.Clone();
						copy.Attributes = AttributeSelector.Apply(selector, copy.Attributes);
						return copy;
					}

					var result = Selected(e);
					result.History = searchCriteria.WithHistory ? store.History.GetValue(e.Uuid).OrEmpty().Select(Selected).ToArray() : null;
					return result;
				}).ToList();
		});

		public InspectionPlanUpdateStatus InspectionPlanUpdate(InspectionPlanChanges changes) => Write(store =>
		{
			var status = new InspectionPlanUpdateStatus();
			var now = DateTime.UtcNow;
			foreach (var path in changes.Delete.OrEmpty())
				store.Delete(store.Find(path), status);
			foreach (var uuid in changes.DeleteByUuid.OrEmpty())
				store.Delete(store.Plan.GetValue(uuid), status);
			foreach (var item in changes.Insert.OrEmpty())
			{
				var entity = item.Clone();
				if (entity.Path == null || entity.Path.Count == 0 || entity.Path.Type != entity.EntityType)
					throw new ArgumentException($"The path '{entity.Path}' does not fit a {entity.EntityType}.");
				if (entity.Uuid == Guid.Empty)
					entity.Uuid = Guid.NewGuid();
				if (store.Find(entity.Path) != null || store.Plan.ContainsKey(entity.Uuid))
					throw new InvalidOperationException($"An entity with the path '{entity.Path}' or the uuid '{entity.Uuid}' exists already!");
				entity.Version = 0;
				entity.Timestamp = now;
				entity.History = null;
				store.Plan[entity.Uuid] = entity;
				status.InsertedInspectionPlans.Add(store.Reference(entity));
			}

			foreach (var item in changes.Update.OrEmpty())
			{
				var entity = store.Plan.GetValue(item.Uuid) ?? throw new InvalidOperationException($"Item with uuid '{item.Uuid}' doesn't exist!");
				store.Version(entity, changes.VersioningEnabled);
				if (item.Path != null && !item.Path.Equals(entity.Path))
					store.Move(entity, item.Path, status);
				entity.Attributes = item.Attributes?.ToArray() ?? entity.Attributes;
				entity.Comment = item.Comment;
				entity.Timestamp = now;
				status.UpdatedInspectionPlans.Add(store.Reference(entity));
			}

			foreach (var move in changes.Move.OrEmpty())
			{
				var entity = store.Find(move.Entity) ?? throw new InvalidOperationException($"Item with path '{move.Entity}' doesn't exist!");
				store.Version(entity, changes.VersioningEnabled);
				store.Move(entity, (move.NewParentEntity ?? PathInformation.Root).Append(entity.Path[entity.Path.Count - 1]), status);
				entity.Comment = move.Comment ?? entity.Comment;
				entity.Timestamp = now;
			}

			store.InspectionPlanTimestamp = DatabaseSettings.Load(_Connection).LastInspectionPlanModificationTimestamp = now;
			return status;
		});

		/// <summary>Deletes the characteristics of the part and its measurements, unless they are to be kept; sub parts stay.</summary>
		public InspectionPlanUpdateStatus InspectionPlanClearPart(SimplePart partToClear, IEnumerable<InspectionPlanClearPartKeepEntities> keepEntities) => Write(store =>
		{
			var status = new InspectionPlanUpdateStatus();
			var keep = keepEntities.OrEmpty().ToList();
			if (!(store.Plan.GetValue(partToClear.Uuid) is InspectionPlanPart part))
				return status;
			if (!keep.Contains(InspectionPlanClearPartKeepEntities.Characteristics))
				foreach (var characteristic in store.Plan.Values.Where(e => e is InspectionPlanCharacteristic && e.Path.ParentPath.Equals(part.Path)).ToList())
					store.Delete(characteristic, status);
			if (!keep.Contains(InspectionPlanClearPartKeepEntities.Measurements))
				store.RemoveMeasurements(store.Measurements.Values.Select(m => m.Data).Where(m => m.PartUuid == part.Uuid), true);
			store.InspectionPlanTimestamp = DatabaseSettings.Load(_Connection).LastInspectionPlanModificationTimestamp = DateTime.UtcNow;
			return status;
		});

		/// <summary>Every version (the stored earlier ones and the current one) of the entities at and below the path; no path means all.</summary>
		public VersioningInformation[] VersioningInformation(PathInformation partPath) => Read(store => store.Plan.Values
			.Where(e => partPath == null || e.Path.StartsWith(partPath))
			.OrderBy(e => e.Path.DisplayName, StringComparer.Ordinal)
			.SelectMany(e => store.History.GetValue(e.Uuid).OrEmpty().Append(e))
			.Select(v => new VersioningInformation { Uuid = v.Uuid, Path = v.Path, Version = v.Version, Timestamp = v.Timestamp, Comment = v.Comment })
			.ToArray());

		public IEnumerable<KeyValuePair<int, SimpleMeasurement>> StreamedMeasurementSearch(MeasurementSearchCriteria searchCriteria, bool isDistinctSearch = false, MeasurementStatistics statistics = MeasurementStatistics.None,
			DateTime? fromLastModified = null, DateTime? toLastModified = null) => Read(store =>
		{
			var c = searchCriteria;
			var rows = store.Search(c.Path, c.PartUuid, c.MeasurementUuid, m => c.SearchCondition?.Matches(m) != false, c.AggregationMeasurements, c.Order, fromLastModified, toLastModified);
			return DataStore.Limit(rows, c.LimitResult).Select(r => new KeyValuePair<int, SimpleMeasurement>(r.Id, store.Measurement(r.Data, c.RequestedMeasurementAttributes, new SimpleMeasurement()))).ToList();
		});

		public string[] DistinctMeasurementAttributValueSearch(DistinctMeasurementAttributeValueSearchCriteria searchCriteria) => Read(store =>
		{
			var c = searchCriteria;
			var rows = store.Search(c.Path, c.PartUuid, c.MeasurementUuid, m => c.SearchCondition?.Matches(m) != false, c.AggregationMeasurements, c.Order, null, null);
			return DataStore.Limit(rows.Select(r => r.Data.GetAttributeValue((ushort)c.RequestedMeasurementAttribute)).Where(v => v != null).Distinct(), c.LimitResult).ToArray();
		});

		/// <summary>Measurements with their values, those of the asked characteristics only; paths of characteristics unless skipped.</summary>
		public IEnumerable<DataMeasurement> StreamedDataSearch(DataSearchCriteria searchCriteria, DateTime? fromLastModified = null, DateTime? toLastModified = null, bool fetchCharacteristicInfo = true) => Read(store =>
		{
			var c = searchCriteria;
			var rows = store.Search(c.Path, c.PartUuid, c.MeasurementRestriction, m => c.SearchCondition?.Matches(m) != false, c.AggregationMeasurements, c.Order, fromLastModified, toLastModified);
			return DataStore.Limit(rows, c.LimitResult).Select(r => store.Measurement(r.Data, c.RequestedMeasurementAttributes, new DataMeasurement
			{
				Characteristics = r.Data.Characteristics.Where(v => DataStore.In(c.CharUuid, v.Uuid)).Select(v => new DataCharacteristic
				{
					Uuid = v.Uuid,
					Path = fetchCharacteristicInfo && !c.SkipPaths ? store.Plan.GetValue(v.Uuid)?.Path : null,
					Value = new DataValue { Attributes = AttributeSelector.Apply(c.RequestedValueAttributes, v.Value?.Attributes) }
				}).ToArray()
			})).ToList();
		});

		public DataUpdateStatus MeasurementUpdate(MeasurementChanges changes) => Write(store =>
		{
			var status = new DataUpdateStatus();
			foreach (var measurement in changes.Insert.OrEmpty())
				store.Insert(measurement, status);
			return status;
		});

		public DataUpdateStatus DataUpdate(DataChanges changes) => Write(store =>
		{
			var status = new DataUpdateStatus();
			foreach (var measurement in changes.Insert.OrEmpty())
				store.Insert(measurement, status);
			foreach (var measurement in changes.Update.OrEmpty())
				store.Update(measurement, true, status);
			foreach (var measurement in changes.MeasurementUpdate.OrEmpty())
				store.Update(measurement, false, status);
			return status;
		});

		public DataUpdateStatus DataDelete(DataDeleteCriteria deleteCriteria, bool deleteMeasurements = true) => Write(store => store.RemoveMeasurements(
			store.Measurements.Values.Select(r => r.Data).Where(m => DataStore.In(deleteCriteria?.MeasurementUuid, m.Uuid) && DataStore.In(deleteCriteria?.PartUuid, m.PartUuid)), deleteMeasurements));

		public DataUpdateStatus DeleteByMeasurementUuids(Guid[] measurementUuids, bool deleteMeasurements = true) => Write(store => store.RemoveMeasurements(
			measurementUuids.OrEmpty().Distinct().Where(store.Measurements.ContainsKey).Select(u => store.Measurements[u].Data), deleteMeasurements));

		/// <summary>
		/// Deletes the measurements of the parts at the paths and of the parts with the uuids (with Deep, of those below them too; neither given means all parts)
		/// that fulfil the condition. There are no aggregated measurements to delete.
		/// </summary>
		public DataUpdateStatus DeleteBySearchCriteria(MeasurementSearchCondition deleteCondition, PathInformation[] partPaths, IEnumerable<Guid> partUuids, AggregationMeasurementSelection aggregationMeasurements,
			bool deleteMeasurements = true, MeasurementDeleteBehavior deep = MeasurementDeleteBehavior.Shallow) => Write(store =>
		{
			HashSet<Guid> parts = null;
			if (partPaths != null || partUuids != null)
			{
				var targets = partPaths.OrEmpty().Select(store.Find).Concat(partUuids.OrEmpty().Select(u => store.Plan.GetValue(u))).OfType<InspectionPlanPart>().ToList();
				parts = new HashSet<Guid>(store.Plan.Values.OfType<InspectionPlanPart>()
					.Where(p => targets.Any(t => deep == MeasurementDeleteBehavior.Deep ? p.Path.StartsWith(t.Path) : p.Uuid == t.Uuid)).Select(p => p.Uuid));
			}

			return store.RemoveMeasurements(store.Measurements.Values.Select(r => r.Data).Where(m => aggregationMeasurements != AggregationMeasurementSelection.AggregationMeasurements
				&& (parts == null || parts.Contains(m.PartUuid)) && deleteCondition?.Matches(m) != false), deleteMeasurements);
		});
	}

	/// <summary>What the data backend keeps of one database.</summary>
	internal sealed class DataStore
	{
		/// <summary>The store in place; one per database.</summary>
		internal sealed class Holder
		{
			public DataStore Current = new DataStore();
		}

		public DomainConfiguration Configuration = new DomainConfiguration();
		public Dictionary<Guid, Catalog> Catalogs = new Dictionary<Guid, Catalog>();
		public Dictionary<Guid, InspectionPlanBase> Plan = new Dictionary<Guid, InspectionPlanBase>();
		public Dictionary<Guid, List<InspectionPlanBase>> History = new Dictionary<Guid, List<InspectionPlanBase>>();
		public Dictionary<Guid, (int Id, DataMeasurement Data)> Measurements = new Dictionary<Guid, (int, DataMeasurement)>();
		public int LastMeasurementId;
		public DateTime InspectionPlanTimestamp, MeasurementTimestamp, ConfigurationTimestamp, CatalogTimestamp;

		public static Holder Of(InMemoryDatabase database) => database.Component(() => new Holder());

		public int PartCount => Plan.Values.Count(e => e is InspectionPlanPart);
		public int ValueCount => Measurements.Values.Sum(m => m.Data.Characteristics.Length);

		public static bool In(Guid[] restriction, Guid uuid) => restriction == null || restriction.Length == 0 || restriction.Contains(uuid);

		public static IEnumerable<T> Limit<T>(IEnumerable<T> items, int limit) => limit < 0 ? items : items.Take(limit);

		public DataStore Copy()
		{
			var copy = (DataStore)MemberwiseClone();
			copy.Configuration = Configuration.Clone();
			copy.Catalogs = Catalogs.ToDictionary(c => c.Key, c => c.Value.Clone());
			copy.Plan = Plan.ToDictionary(e => e.Key, e => e.Value.Clone());
			copy.History = History.ToDictionary(h => h.Key, h => h.Value.Select(v => v.Clone()).ToList());
			copy.Measurements = Measurements.ToDictionary(m => m.Key, m => (m.Value.Id, m.Value.Data.Clone()));
			return copy;
		}

		public IEnumerable<AttributeItem> Items(Entity entity)
		{
			switch (entity)
			{
				case Entity.Part: return Plan.Values.OfType<InspectionPlanPart>();
				case Entity.Characteristic: return Plan.Values.OfType<InspectionPlanCharacteristic>();
				case Entity.Value: return Measurements.Values.SelectMany(m => m.Data.Characteristics).Select(c => c.Value).Where(v => v != null);
				case Entity.Catalog: return Catalogs.Values.SelectMany(c => c.CatalogEntries);
				default: return Measurements.Values.Select(m => m.Data);
			}
		}

		public InspectionPlanBase Find(PathInformation path) => path == null ? null : Plan.Values.FirstOrDefault(e => e.Path.Equals(path));

		/// <summary>The nearest stored part above the path.</summary>
		public Guid ParentPartUuid(PathInformation path)
		{
			for (var count = path.Count - 1; count > 0; count--)
				if (path[count - 1].Type == InspectionPlanEntity.Part && Find(path.Take(count)) is InspectionPlanPart part)
					return part.Uuid;
			return Guid.Empty;
		}

		public InspectionPlanReference Reference(InspectionPlanBase entity) => new InspectionPlanReference(ParentPartUuid(entity.Path), entity.EntityType, entity.Uuid, entity.Path);

		/// <summary>With versioning, keeps the current state as an earlier version.</summary>
		public void Version(InspectionPlanBase entity, bool versioningEnabled)
		{
			if (!versioningEnabled)
				return;
			var version = entity.Clone();
			version.History = null;
			if (!History.TryGetValue(entity.Uuid, out var versions))
				History[entity.Uuid] = versions = new List<InspectionPlanBase>();
			versions.Add(version);
			entity.Version++;
		}

		/// <summary>Gives the entity a new path, and those below it theirs; each counts as renamed.</summary>
		public void Move(InspectionPlanBase entity, PathInformation newPath, InspectionPlanUpdateStatus status)
		{
			var oldPath = entity.Path;
			if (newPath.Count == 0 || newPath.Type != entity.EntityType || newPath.StartsWith(oldPath) || Find(newPath) != null)
				throw new InvalidOperationException($"'{oldPath}' cannot become '{newPath}': the path is taken, or does not fit.");
			var moved = Plan.Values.Where(e => e.Path.StartsWith(oldPath)).ToList();
			var old = moved.Select(Reference).ToList();
			foreach (var item in moved)
				item.Path = item.Path.Rebase(oldPath, newPath);
			for (var i = 0; i < moved.Count; i++)
				status.RenamedInspectionPlans.Add((old[i], Reference(moved[i])));
		}

		/// <summary>Deletes the entity with everything below it, the measurements of the deleted parts and the values of the deleted characteristics.</summary>
		public void Delete(InspectionPlanBase entity, InspectionPlanUpdateStatus status)
		{
			if (entity == null)
				return;
			var doomed = Plan.Values.Where(e => e.Path.StartsWith(entity.Path)).ToList();
			foreach (var group in doomed.GroupBy(e => (Parent: ParentPartUuid(e.Path), e.EntityType)).ToList())
				status.DeletedInspectionPlans.Add(new DeletedInspectionPlanReference(group.Key.Parent, group.Key.EntityType, group.Select(e => e.Uuid).ToArray()));
			var uuids = new HashSet<Guid>(doomed.Select(e => e.Uuid));
			foreach (var uuid in uuids)
			{
				Plan.Remove(uuid);
				History.Remove(uuid);
			}

			foreach (var measurement in Measurements.Values.Where(m => uuids.Contains(m.Data.PartUuid)).ToList())
				Measurements.Remove(measurement.Data.Uuid);
			foreach (var measurement in Measurements.Values)
				measurement.Data.Characteristics = measurement.Data.Characteristics.Where(c => !uuids.Contains(c.Uuid)).ToArray();
		}

		/// <summary>
		/// The measurements of the part at the path (with Deep, of the parts below it too; no path means all parts), of the parts and with the uuids given
		/// (none given means no restriction), changed in the time span, that fulfil the condition; in the order asked for, else as they were stored.
		/// </summary>
		public IEnumerable<(int Id, DataMeasurement Data)> Search(DataSearchPath path, Guid[] partUuids, Guid[] measurementUuids, Func<IAttributeItem, bool> condition,
			AggregationMeasurementSelection aggregation, Order[] order, DateTime? from, DateTime? to)
		{
			var parts = path?.Path == null ? null : new HashSet<Guid>(Plan.Values.OfType<InspectionPlanPart>().Where(p => path.Deep ? p.Path.StartsWith(path.Path) : p.Path.Equals(path.Path)).Select(p => p.Uuid));
			IEnumerable<(int Id, DataMeasurement Data)> rows = Measurements.Values
				.Where(r => aggregation != AggregationMeasurementSelection.AggregationMeasurements && (parts == null || parts.Contains(r.Data.PartUuid)) && In(partUuids, r.Data.PartUuid)
					&& In(measurementUuids, r.Data.Uuid) && (from == null || r.Data.LastModified >= from) && (to == null || r.Data.LastModified <= to) && condition(r.Data))
				.OrderBy(r => r.Id);
			foreach (var o in order.OrEmpty().Reverse())
			{
				var type = (Configuration.GetDefinition(o.Attribute) as AttributeDefinition)?.Type;
				var comparer = Comparer<string>.Create((x, y) => AttributeValueComparer.Compare(x, y, type));
				rows = o.Direction == OrderDirection.Ascending ? rows.OrderBy(r => r.Data.GetAttributeValue(o.Attribute), comparer) : rows.OrderByDescending(r => r.Data.GetAttributeValue(o.Attribute), comparer);
			}

			return rows.ToList();
		}

		public T Measurement<T>(DataMeasurement data, AttributeSelector selector, T target) where T : SimpleMeasurement
		{
			target.Uuid = data.Uuid;
			target.PartUuid = data.PartUuid;
			target.PartPath = Plan.GetValue(data.PartUuid)?.Path;
			target.Created = data.Created;
			target.LastModified = data.LastModified;
			target.Attributes = AttributeSelector.Apply(selector, data.Attributes);
			return target;
		}

		private InspectionPlanPart Part(Guid uuid) => Plan.GetValue(uuid) as InspectionPlanPart ?? throw new InvalidOperationException($"Part with uuid '{uuid}' doesn't exist!");

		/// <summary>The values of a measurement; each belongs to a characteristic of the measurement's part.</summary>
		private DataCharacteristic[] Values(SimpleMeasurement measurement, InspectionPlanPart part) => ((measurement as DataMeasurement)?.Characteristics).OrEmpty().Select(c =>
			Plan.GetValue(c.Uuid) is InspectionPlanCharacteristic characteristic && characteristic.Path.ParentPartPath.Equals(part.Path)
				? new DataCharacteristic { Uuid = c.Uuid, Value = new DataValue { Attributes = (c.Value?.Attributes).OrEmpty().ToArray() } }
				: throw new InvalidOperationException($"Characteristic with uuid '{c.Uuid}' doesn't exist in the part '{part.Path}'!")).ToArray();

		public void Insert(SimpleMeasurement measurement, DataUpdateStatus status)
		{
			var part = Part(measurement.PartUuid);
			var uuid = measurement.Uuid == Guid.Empty ? Guid.NewGuid() : measurement.Uuid;
			if (Measurements.ContainsKey(uuid))
				throw new InvalidOperationException($"Measurement with uuid '{uuid}' exists already!");
			var now = MeasurementTimestamp = DateTime.UtcNow;
			var stored = new DataMeasurement { Uuid = uuid, PartUuid = part.Uuid, Created = now, LastModified = now, Attributes = measurement.Attributes.OrEmpty().ToArray(), Characteristics = Values(measurement, part) };
			Measurements[uuid] = (++LastMeasurementId, stored);
			status.InsertedMeasurements.Add(new MeasurementReference(part.Uuid, uuid));
		}

		/// <summary>Replaces the attributes of a measurement (it may go to another part), and, with values, its values.</summary>
		public void Update(SimpleMeasurement measurement, bool withValues, DataUpdateStatus status)
		{
			var stored = Measurements.TryGetValue(measurement.Uuid, out var row) ? row.Data : throw new InvalidOperationException($"Measurement with uuid '{measurement.Uuid}' doesn't exist!");
			var part = Part(measurement.PartUuid == Guid.Empty ? stored.PartUuid : measurement.PartUuid);
			stored.PartUuid = part.Uuid;
			stored.Attributes = measurement.Attributes.OrEmpty().ToArray();
			if (withValues)
				stored.Characteristics = Values(measurement, part);
			stored.LastModified = MeasurementTimestamp = DateTime.UtcNow;
			status.UpdatedMeasurements.Add(new MeasurementReference(part.Uuid, stored.Uuid));
		}

		/// <summary>Deletes the measurements, or only their values.</summary>
		public DataUpdateStatus RemoveMeasurements(IEnumerable<DataMeasurement> measurements, bool deleteMeasurements)
		{
			var status = new DataUpdateStatus();
			var list = measurements.ToList();
			foreach (var measurement in list)
			{
				if (deleteMeasurements)
				{
					Measurements.Remove(measurement.Uuid);
					status.DeletedMeasurements.Add(new DeletedMeasurementReference(measurement.PartUuid, measurement.Uuid));
					continue;
				}

				measurement.Characteristics = new DataCharacteristic[0];
				measurement.LastModified = DateTime.UtcNow;
				status.UpdatedMeasurements.Add(new MeasurementReference(measurement.PartUuid, measurement.Uuid));
			}

			if (list.Count > 0)
				MeasurementTimestamp = DateTime.UtcNow;
			return status;
		}
	}
}
