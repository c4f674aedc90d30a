// Stand-in for the data backend's request, criteria, condition and update status types (Backend.Application.AppServices.DataService).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Paths;
using RestApi = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService
{
	/// <summary>Creates the data backend that serves a user.</summary>
	public interface IDataServiceFactory
	{
		IDataServiceBackend Create(string userName);
	}

	public partial class ServiceInformation
	{
		public string Version { get; set; }
		public bool SecurityEnabled { get; set; }
		public int PartCount { get; set; }
		public int CharacteristicCount { get; set; }
		public int MeasurementCount { get; set; }
		public int ValueCount { get; set; }
		public DateTime InspectionPlanTimestamp { get; set; }
		public DateTime MeasurementTimestamp { get; set; }
		public DateTime ConfigurationTimestamp { get; set; }
		public DateTime CatalogTimestamp { get; set; }

		public static RestApi.ServiceInformation ToRest(ServiceInformation information) => new RestApi.ServiceInformation
		{
			Version = information.Version, SecurityEnabled = information.SecurityEnabled,
			PartCount = information.PartCount, CharacteristicCount = information.CharacteristicCount, MeasurementCount = information.MeasurementCount, ValueCount = information.ValueCount,
			InspectionPlanTimestamp = information.InspectionPlanTimestamp, MeasurementTimestamp = information.MeasurementTimestamp,
			ConfigurationTimestamp = information.ConfigurationTimestamp, CatalogTimestamp = information.CatalogTimestamp
		};
	}

	public class InterfaceVersionRange
	{
		public Version[] SupportedVersions { get; set; } = new Version[0];

		public static Api.Common.Data.InterfaceVersionRange ToRest(InterfaceVersionRange range) => new Api.Common.Data.InterfaceVersionRange { SupportedVersions = range.SupportedVersions.ToArray() };
	}

	/// <summary>One version of an inspection plan entity.</summary>
	public class VersioningInformation
	{
		public Guid Uuid { get; set; }
		public PathInformation Path { get; set; }
		public int Version { get; set; }
		public DateTime Timestamp { get; set; }
		public string Comment { get; set; }

		public static RestApi.VersioningInformation ToRest(VersioningInformation information) => new RestApi.VersioningInformation
		{
			Uuid = information.Uuid, Path = Common.Mappings.PathInformationMappingExtensions.ToRest(information.Path), Version = information.Version, Timestamp = information.Timestamp, Comment = information.Comment
		};
	}

	public enum OrderDirection { Ascending, Descending }

	public class Order
	{
		public Order(ushort attribute, OrderDirection direction, Entity entity)
		{
			Attribute = attribute;
			Direction = direction;
			Entity = entity;
		}

		public ushort Attribute { get; }
		public OrderDirection Direction { get; }
		public Entity Entity { get; }
	}

	public enum Operation { Equal, NotEqual, LessThan, LessThanOrEquals, GreaterThan, GreaterThanOrEquals, Like }

	public static class OperationMappingExtensions
	{
		/// <summary>The REST operation; a like with the user's wildcards is a like (its value needs the database wildcards).</summary>
		public static Operation FromRest(this RestApi.Operation operation) => operation == RestApi.Operation.IsLikeWithWildcards ? Operation.Like : (Operation)(int)operation;
	}

	/// <summary>Compares attribute values as the database does: numbers and dates by value, text ordinally without case; a missing value comes first.</summary>
	public static class AttributeValueComparer
	{
		private static bool TryNumber(string value, out double number) => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);

		private static bool TryDate(string value, out DateTimeOffset date) => DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date);

		public static int Compare(string x, string y, AttributeType? type = null)
		{
			if (x == null || y == null)
				return x == null ? y == null ? 0 : -1 : 1;
			if (type != AttributeType.AlphaNumeric && type != AttributeType.DateTime && TryNumber(x, out var nx) && TryNumber(y, out var ny))
				return nx.CompareTo(ny);
			if (type != AttributeType.AlphaNumeric && TryDate(x, out var dx) && TryDate(y, out var dy))
				return dx.CompareTo(dy);
			return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Whether <paramref name="stored"/> satisfies the condition; Like takes the database wildcards '%' and '_'.</summary>
		public static bool Matches(string stored, Operation operation, string value, AttributeType? type = null)
		{
			if (stored == null)
				return operation == Operation.NotEqual;
			if (operation == Operation.Like)
				return Regex.IsMatch(stored, "^" + Regex.Escape(value ?? "").Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			var result = Compare(stored, value, type);
			switch (operation)
			{
				case Operation.Equal: return result == 0;
				case Operation.NotEqual: return result != 0;
				case Operation.LessThan: return result < 0;
				case Operation.LessThanOrEquals: return result <= 0;
				case Operation.GreaterThan: return result > 0;
				default: return result >= 0;
			}
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration
{
	public partial class ConfigurationUpdateChanges
	{
		public ConfigurationChangeEntry[] Insert { get; set; }
		public ConfigurationChangeEntry[] Update { get; set; }
		public ConfigurationChangeEntry[] Delete { get; set; }
	}

	public class ConfigurationChangeEntry
	{
		public ConfigurationChangeEntry(Entity entity, AbstractAttributeDefinition definition)
		{
			Entity = entity;
			Definition = definition;
		}

		public Entity Entity { get; }
		public AbstractAttributeDefinition Definition { get; }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs
{
	public partial class CatalogueSearchCriteria
	{
		/// <summary>The catalogs to find; none means all.</summary>
		public Guid[] CatalogueRestriction { get; set; }
	}

	/// <summary>Changes to catalogs, applied in this order: delete, remove entries, create, update, append entries.</summary>
	public partial class CatalogueChanges
	{
		public CatalogueDeleteChanges[] DeleteCatalogue { get; set; }
		public CatalogueRemoveFromCatalogue[] RemoveFromCatalogue { get; set; }
		public CatalogueCreateChanges[] CreateCatalogue { get; set; }
		public CatalogueSimpleChanges[] Update { get; set; }
		public CatalogueUpdateChanges[] UpdateCatalogue { get; set; }
		public CatalogueAppendToCatalogue[] AppendToCatalogue { get; set; }
	}

	public class CatalogueCreateChanges
	{
		public Catalog Catalog { get; set; }
		public ushort[] Attributes { get; set; }
	}

	public class CatalogueUpdateChanges
	{
		public Catalog Catalog { get; set; }
		public ushort[] Attributes { get; set; }
	}

	/// <summary>New names of catalogs, and new attribute values of entries (an unknown key adds the entry).</summary>
	public class CatalogueSimpleChanges
	{
		public SimpleCatalog[] Catalogs { get; set; }
		public CatalogueEntrySimpleChanges[] CatalogueEntries { get; set; }
	}

	public class CatalogueEntrySimpleChanges
	{
		public Guid Catalogue { get; set; }
		public CatalogEntry[] CatalogEntries { get; set; }
	}

	public class CatalogueDeleteChanges
	{
		public Guid Catalogue { get; set; }
	}

	public class CatalogueAppendToCatalogue
	{
		public Guid ToCatalogue { get; set; }
		public CatalogEntry[] CatalogEntries { get; set; }
	}

	public class CatalogueRemoveFromCatalogue
	{
		public Guid FromCatalogue { get; set; }
		public CatalogEntry[] CatalogEntries { get; set; }
	}

	public class CatalogueUpdateStatus
	{
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan
{
	public enum RestrictToEntityType { All, Parts, Characteristics, PartAndParentParts, Subparts }

	/// <summary>
	/// Finds the entities below <see cref="StartPath"/> (the root when unset) down to <see cref="Depth"/> levels; with a uuid restriction,
	/// the entities with these uuids below the start path, at any depth.
	/// </summary>
	public partial class InspectionPlanSearchCriteria
	{
		public AttributeSelector RequestedPartAttributes { get; set; }
		public AttributeSelector RequestedCharacteristicAttributes { get; set; }
		public bool WithHistory { get; set; }
		public ushort Depth { get; set; } = ushort.MaxValue;
		public PathInformation StartPath { get; set; }
		public Guid[] UuidRestriction { get; set; }
		public RestrictToEntityType RestrictToEntity { get; set; }
		public bool RestrictToEntitySpecified { get; set; }
		public InspectionPlanSearchCondition SearchCondition { get; set; }
	}

	/// <summary>Changes to the inspection plan, applied in this order: delete, delete by uuid, insert, update (a changed path renames), move.</summary>
	public partial class InspectionPlanChanges
	{
		public PathInformation[] Delete { get; set; }
		public Guid[] DeleteByUuid { get; set; }
		public InspectionPlanBase[] Insert { get; set; }
		public InspectionPlanBase[] Update { get; set; }
		public InspectionPlanMove[] Move { get; set; }
		public bool VersioningEnabled { get; set; }
	}

	/// <summary>Moves an entity, with everything below it, under a new parent; it keeps its name.</summary>
	public class InspectionPlanMove
	{
		public PathInformation Entity { get; set; }
		public PathInformation NewParentEntity { get; set; }
		public string Comment { get; set; }
		public DateTime Timestamp { get; set; }
	}

	public enum InspectionPlanClearPartKeepEntities { Characteristics, Measurements }

	public abstract class InspectionPlanSearchBaseCondition
	{
		internal abstract bool Matches(IAttributeItem item);
	}

	public class InspectionPlanSearchAnd : InspectionPlanSearchBaseCondition
	{
		public InspectionPlanSearchBaseCondition[] Conditions { get; set; }
		internal override bool Matches(IAttributeItem item) => Conditions?.All(c => c == null || c.Matches(item)) ?? true;
	}

	public class InspectionPlanSearchAttributeCondition : InspectionPlanSearchBaseCondition
	{
		public ushort Attribute { get; set; }
		public Operation Operation { get; set; }
		public string Value { get; set; }
		internal override bool Matches(IAttributeItem item) => AttributeValueComparer.Matches(item.GetAttribute(Attribute)?.Value, Operation, Value);
	}

	/// <summary>A condition on the entities of one type; the others are not restricted.</summary>
	public class InspectionPlanSearchCondition
	{
		public InspectionPlanSearchCondition(InspectionPlanSearchBaseCondition condition, InspectionPlanEntity entity)
		{
			Condition = condition;
			Entity = entity;
		}

		public InspectionPlanSearchBaseCondition Condition { get; }
		public InspectionPlanEntity Entity { get; }
	}

	public class InspectionPlanReference
	{
		public InspectionPlanReference(Guid parentPartUuid, InspectionPlanEntity type, Guid inspectionPlanUuid, PathInformation inspectionPlanPath)
		{
			ParentPartUuid = parentPartUuid;
			Type = type;
			InspectionPlanUuid = inspectionPlanUuid;
			InspectionPlanPath = inspectionPlanPath;
		}

		/// <summary>The nearest part above the entity (empty when there is none).</summary>
		public Guid ParentPartUuid { get; }
		public InspectionPlanEntity Type { get; }
		public Guid InspectionPlanUuid { get; }
		public PathInformation InspectionPlanPath { get; }
	}

	public class DeletedInspectionPlanReference
	{
		public DeletedInspectionPlanReference(Guid parentPartUuid, InspectionPlanEntity type, params Guid[] inspectionPlanUuids)
		{
			ParentPartUuid = parentPartUuid;
			Type = type;
			InspectionPlanUuids = inspectionPlanUuids;
		}

		public Guid ParentPartUuid { get; }
		public InspectionPlanEntity Type { get; }
		public IEnumerable<Guid> InspectionPlanUuids { get; }
	}

	public class InspectionPlanUpdateStatus
	{
		public IList<InspectionPlanReference> InsertedInspectionPlans { get; } = new List<InspectionPlanReference>();
		public IList<InspectionPlanReference> UpdatedInspectionPlans { get; } = new List<InspectionPlanReference>();
		public IList<DeletedInspectionPlanReference> DeletedInspectionPlans { get; } = new List<DeletedInspectionPlanReference>();

		/// <summary>Every entity whose path changed, the moved or renamed one and those below it.</summary>
		public IList<(InspectionPlanReference Old, InspectionPlanReference New)> RenamedInspectionPlans { get; } = new List<(InspectionPlanReference, InspectionPlanReference)>();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data
{
	/// <summary>The parts to search: the part at <see cref="Path"/>, and with <see cref="Deep"/> those below it; no path means all parts.</summary>
	public class DataSearchPath
	{
		public DataSearchPath(bool deep, PathInformation path)
		{
			Deep = deep;
			Path = path;
		}

		public bool Deep { get; }
		public PathInformation Path { get; }
	}

	public partial class DataSearchCriteria
	{
		public AttributeSelector RequestedValueAttributes { get; set; }
		public AttributeSelector RequestedMeasurementAttributes { get; set; }
		public Order[] Order { get; set; }
		public bool SkipPaths { get; set; }
		public DataSearchPath Path { get; set; }
		public Guid[] PartUuid { get; set; }
		public Guid[] CharUuid { get; set; }
		public int LimitResult { get; set; } = -1;
		public Guid[] MeasurementRestriction { get; set; }
		public ushort[] MergeAttributes { get; set; }
		public AggregationMeasurementSelection AggregationMeasurements { get; set; }
		public DataSearchCondition SearchCondition { get; set; }
	}

	/// <summary>Writes of measurements: inserts with values, updates with values (they replace the values), updates of the measurement attributes only.</summary>
	public partial class DataChanges
	{
		public DataMeasurement[] Insert { get; set; }
		public DataMeasurement[] Update { get; set; }
		public SimpleMeasurement[] MeasurementUpdate { get; set; }

		public static DataChanges CreateInsert(IEnumerable<DataMeasurement> measurements) => new DataChanges { Insert = measurements?.ToArray() };
		public static DataChanges CreateUpdate(IEnumerable<DataMeasurement> measurements) => new DataChanges { Update = measurements?.ToArray() };
		public static DataChanges CreateMeasurementUpdate(IEnumerable<SimpleMeasurement> measurements) => new DataChanges { MeasurementUpdate = measurements?.ToArray() };
	}

	/// <summary>The measurements to delete: these measurements and those of these parts; neither means all.</summary>
	public partial class DataDeleteCriteria
	{
		public Guid[] MeasurementUuid { get; set; }
		public Guid[] PartUuid { get; set; }
	}

	public abstract class DataSearchCondition
	{
		internal abstract bool Matches(IAttributeItem measurement);
	}

	public class DataSearchAnd : DataSearchCondition
	{
		public DataSearchAnd(params DataSearchCondition[] conditions)
		{
			Conditions = conditions ?? new DataSearchCondition[0];
		}

		public DataSearchCondition[] Conditions { get; }
		internal override bool Matches(IAttributeItem measurement) => Conditions.All(c => c == null || c.Matches(measurement));
	}

	public class DataSearchAttributeCondition : DataSearchCondition
	{
		public ushort Attribute { get; set; }
		public Operation Operation { get; set; }
		public string Value { get; set; }

		/// <summary>The attribute's type from the configuration; unset, the values tell.</summary>
		public AttributeType? Type { get; set; }

		internal override bool Matches(IAttributeItem measurement) => AttributeValueComparer.Matches(measurement.GetAttribute(Attribute)?.Value, Operation, Value, Type);
	}

	public class MeasurementReference
	{
		public MeasurementReference(Guid parentPartUuid, Guid measurementUuid)
		{
			ParentPartUuid = parentPartUuid;
			MeasurementUuid = measurementUuid;
		}

		public Guid ParentPartUuid { get; }
		public Guid MeasurementUuid { get; }
	}

	public class DeletedMeasurementReference
	{
		public DeletedMeasurementReference(Guid parentPartUuid, params Guid[] measurementUuids)
		{
			ParentPartUuid = parentPartUuid;
			MeasurementUuids = measurementUuids;
		}

		public Guid ParentPartUuid { get; }
		public IEnumerable<Guid> MeasurementUuids { get; }
	}

	/// <summary>What a write did to measurements; deletions are grouped per part.</summary>
	public class DataUpdateStatus
	{
		public IList<MeasurementReference> InsertedMeasurements { get; } = new List<MeasurementReference>();
		public IList<MeasurementReference> UpdatedMeasurements { get; } = new List<MeasurementReference>();
		public IList<DeletedMeasurementReference> DeletedMeasurements { get; } = new List<DeletedMeasurementReference>();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements
{
	public enum AggregationMeasurementSelection { Measurements, AggregationMeasurements, All }

	public enum MeasurementDeleteBehavior { OnlySelectedTarget, Shallow = OnlySelectedTarget, Deep }

	public enum MeasurementMergeCondition { DefaultMode, None, MeasurementsInAtLeastTwoParts, MeasurementsInAllParts }

	public enum MeasurementStatistics { None, Simple, Detailed }

	public partial class MeasurementSearchCriteria
	{
		public AttributeSelector RequestedMeasurementAttributes { get; set; }
		public Order[] Order { get; set; }
		public DataSearchPath Path { get; set; }
		public Guid[] PartUuid { get; set; }
		public MeasurementSearchCondition SearchCondition { get; set; }
		public int LimitResult { get; set; } = -1;
		public Guid[] MeasurementUuid { get; set; }
		public ushort[] MergeAttributes { get; set; }
		public MeasurementMergeCondition MergeCondition { get; set; }
		public Guid? MergeMasterPart { get; set; }
		public AggregationMeasurementSelection AggregationMeasurements { get; set; }

		public DataSearchCriteria ToDataSearchCriteria() => new DataSearchCriteria
		{
			RequestedMeasurementAttributes = RequestedMeasurementAttributes, Order = Order, Path = Path, PartUuid = PartUuid, SearchCondition = SearchCondition.ToDataSearchCondition(),
			LimitResult = LimitResult, MeasurementRestriction = MeasurementUuid, MergeAttributes = MergeAttributes, AggregationMeasurements = AggregationMeasurements
		};
	}

	public partial class DistinctMeasurementAttributeValueSearchCriteria
	{
		public short RequestedMeasurementAttribute { get; set; }
		public Order[] Order { get; set; }
		public DataSearchPath Path { get; set; }
		public Guid[] PartUuid { get; set; }
		public MeasurementSearchCondition SearchCondition { get; set; }
		public short LimitResult { get; set; } = -1;
		public Guid[] MeasurementUuid { get; set; }
		public AggregationMeasurementSelection AggregationMeasurements { get; set; }
	}

	/// <summary>New measurements without values.</summary>
	public partial class MeasurementChanges
	{
		public MeasurementChanges(params EmptyMeasurement[] insert)
		{
			Insert = insert;
		}

		public EmptyMeasurement[] Insert { get; set; }
	}

	public abstract class MeasurementSearchCondition
	{
		internal abstract bool Matches(IAttributeItem measurement);
	}

	public class MeasurementSearchAnd : MeasurementSearchCondition
	{
		public MeasurementSearchAnd(params MeasurementSearchCondition[] conditions)
		{
			Conditions = conditions ?? new MeasurementSearchCondition[0];
		}

		public MeasurementSearchCondition[] Conditions { get; }
		internal override bool Matches(IAttributeItem measurement) => Conditions.All(c => c == null || c.Matches(measurement));
	}

	public class MeasurementSearchAttributeCondition : MeasurementSearchCondition
	{
		public ushort Attribute { get; set; }
		public Operation Operation { get; set; }
		public string Value { get; set; }
		public AttributeType? Type { get; set; }
		internal override bool Matches(IAttributeItem measurement) => AttributeValueComparer.Matches(measurement.GetAttribute(Attribute)?.Value, Operation, Value, Type);
	}

	public static class MeasurementSearchConditionExtensions
	{
		public static DataSearchCondition ToDataSearchCondition(this MeasurementSearchCondition condition)
		{
			switch (condition)
			{
				case null: return null;
				case MeasurementSearchAnd and: return new DataSearchAnd(and.Conditions.Select(ToDataSearchCondition).ToArray());
				case MeasurementSearchAttributeCondition c: return new DataSearchAttributeCondition { Attribute = c.Attribute, Operation = c.Operation, Value = c.Value, Type = c.Type };
				default: throw new NotSupportedException(condition.GetType().Name);
			}
		}
	}

	/// <summary>A measurement filter as the REST clients send it, before the attribute types are known.</summary>
	public abstract class GenericSearchCondition
	{
		public static GenericSearchCondition FromRest(RestApi.GenericSearchCondition condition)
		{
			switch (condition)
			{
				case null: return null;
				case RestApi.GenericSearchAnd and: return new GenericSearchAnd(and.Conditions.Select(FromRest).ToArray());
				case RestApi.GenericSearchAttributeCondition c:
					var like = c.Operation == RestApi.Operation.IsLikeWithWildcards;
					return new GenericSearchAttributeCondition { Attribute = c.Attribute, Operation = c.Operation.FromRest(), Value = like ? c.Value?.Replace('*', '%').Replace('?', '_') : c.Value };
				default: throw new NotSupportedException(condition.GetType().Name);
			}
		}
	}

	public class GenericSearchAnd : GenericSearchCondition
	{
		public GenericSearchAnd(params GenericSearchCondition[] conditions)
		{
			Conditions = conditions ?? new GenericSearchCondition[0];
		}

		public GenericSearchCondition[] Conditions { get; }
	}

	public class GenericSearchAttributeCondition : GenericSearchCondition
	{
		public ushort Attribute { get; set; }
		public Operation Operation { get; set; }
		public string Value { get; set; }
	}

	/// <summary>The filter of the REST clients' measurement searches, shared by the three kinds.</summary>
	public abstract class AbstractMeasurementFilterAttributes
	{
		public Order[] OrderBy { get; set; }
		public bool Deep { get; set; }
		public Guid[] PartUuids { get; set; }
		public GenericSearchCondition SearchCondition { get; set; }
		public int LimitResult { get; set; } = -1;
		public Guid[] MeasurementUuids { get; set; }
		public AggregationMeasurementSelection AggregationMeasurements { get; set; }

		protected T Fill<T>(RestApi.AbstractMeasurementFilterAttributes filter) where T : AbstractMeasurementFilterAttributes
		{
			OrderBy = filter.OrderBy?.Select(o => new Order(o.Attribute, o.Direction == RestApi.OrderDirection.Asc ? OrderDirection.Ascending : OrderDirection.Descending, (Entity)o.Entity)).ToArray();
			Deep = filter.Deep;
			PartUuids = filter.PartUuids;
			SearchCondition = GenericSearchCondition.FromRest(filter.SearchCondition);
			LimitResult = filter.LimitResult;
			MeasurementUuids = filter.MeasurementUuids;
			AggregationMeasurements = (AggregationMeasurementSelection)filter.AggregationMeasurements;
			return (T)this;
		}
	}

	public class MeasurementFilterAttributes : AbstractMeasurementFilterAttributes
	{
		public AttributeSelector RequestedMeasurementAttributes { get; set; }
		public ushort[] MergeAttributes { get; set; }
		public MeasurementMergeCondition MergeCondition { get; set; }
		public Guid? MergeMasterPart { get; set; }
		public MeasurementStatistics Statistics { get; set; }

		public static MeasurementFilterAttributes FromRest(RestApi.MeasurementFilterAttributes filter)
		{
			var result = new MeasurementFilterAttributes().Fill<MeasurementFilterAttributes>(filter);
			result.RequestedMeasurementAttributes = Attributes.Mappings.AttributeMappingExtensions.FromRest(filter.RequestedMeasurementAttributes);
			result.MergeAttributes = filter.MergeAttributes;
			result.MergeCondition = filter.MergeCondition == RestApi.MeasurementMergeCondition.None ? MeasurementMergeCondition.None : (MeasurementMergeCondition)((int)filter.MergeCondition + 1);
			result.MergeMasterPart = filter.MergeMasterPart;
			result.Statistics = (MeasurementStatistics)filter.Statistics;
			return result;
		}
	}

	public class DistinctMeasurementFilterAttributes : AbstractMeasurementFilterAttributes
	{
		public static DistinctMeasurementFilterAttributes FromRest(RestApi.DistinctMeasurementFilterAttributes filter) => new DistinctMeasurementFilterAttributes().Fill<DistinctMeasurementFilterAttributes>(filter);
	}

	public class MeasurementValueFilterAttributes : AbstractMeasurementFilterAttributes
	{
		public AttributeSelector RequestedValueAttributes { get; set; }
		public AttributeSelector RequestedMeasurementAttributes { get; set; }
		public Guid[] CharacteristicsUuidList { get; set; }
		public ushort[] MergeAttributes { get; set; }

		public static MeasurementValueFilterAttributes FromRest(RestApi.MeasurementValueFilterAttributes filter)
		{
			var result = new MeasurementValueFilterAttributes().Fill<MeasurementValueFilterAttributes>(filter);
			result.RequestedValueAttributes = Attributes.Mappings.AttributeMappingExtensions.FromRest(filter.RequestedValueAttributes);
			result.RequestedMeasurementAttributes = Attributes.Mappings.AttributeMappingExtensions.FromRest(filter.RequestedMeasurementAttributes);
			result.CharacteristicsUuidList = filter.CharacteristicsUuidList;
			result.MergeAttributes = filter.MergeAttributes;
			return result;
		}
	}
}
