// Stand-in for the PiWeb API's REST data service types (API client library): configuration, catalogs, inspection plan, measurements, filters, the client contract.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public class ServiceInformation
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
	}

	public enum Entity { Part, Characteristic, Measurement, Value, Catalog }

	public enum AttributeType { AlphaNumeric, Integer, Float, DateTime }

	public abstract class AbstractAttributeDefinition
	{
		public ushort Key { get; set; }
		public string Description { get; set; }
		public bool QueryEfficient { get; set; }
	}

	public class AttributeDefinition : AbstractAttributeDefinition
	{
		public AttributeDefinition()
		{ }

		public AttributeDefinition(ushort key, string description, AttributeType type, ushort length)
		{
			Key = key;
			Description = description;
			Type = type;
			Length = length;
		}

		public AttributeType Type { get; set; }
		public ushort Length { get; set; }
	}

	public class CatalogAttributeDefinition : AbstractAttributeDefinition
	{
		public Guid Catalog { get; set; }
	}

	public class Configuration
	{
		public AbstractAttributeDefinition[] PartAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] CharacteristicAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] MeasurementAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] ValueAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] CatalogAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public IEnumerable<AbstractAttributeDefinition> AllAttributes => PartAttributes.Concat(CharacteristicAttributes).Concat(MeasurementAttributes).Concat(ValueAttributes).Concat(CatalogAttributes);
	}

	public class Attribute
	{
		public Attribute(ushort key, string value)
		{
			Key = key;
			Value = value;
		}

		public ushort Key { get; set; }
		public string Value { get; set; }
		public override string ToString() => $"{Key}={Value}";
	}

	public class CatalogEntry
	{
		public short Key { get; set; }
		public Attribute[] Attributes { get; set; } = new Attribute[0];
	}

	public class Catalog
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public ushort[] ValidAttributes { get; set; } = new ushort[0];
		public CatalogEntry[] CatalogEntries { get; set; } = new CatalogEntry[0];
	}

	public enum InspectionPlanEntity { Part, Characteristic }

	public class PathElement
	{
		public PathElement(InspectionPlanEntity type, string value)
		{
			Type = type;
			Value = value;
		}

		public InspectionPlanEntity Type { get; set; }
		public string Value { get; set; }
	}

	/// <summary>The path of a part or characteristic: its elements from the top.</summary>
	public class PathInformation : IEnumerable<PathElement>
	{
		private readonly PathElement[] _Elements;

		public PathInformation(params PathElement[] elements)
		{
			_Elements = elements ?? new PathElement[0];
		}

		public PathInformation(PathInformation parent, PathElement element) : this((parent ?? Root).Concat(new[] { element }).ToArray())
		{ }

		public static PathInformation Root => new PathInformation();
		public int Count => _Elements.Length;
		public PathElement this[int index] => _Elements[index];
		public string Name => Count == 0 ? "" : _Elements[Count - 1].Value;
		public PathInformation ParentPath => Count == 0 ? null : new PathInformation(_Elements.Take(Count - 1).ToArray());
		public IEnumerator<PathElement> GetEnumerator() => ((IEnumerable<PathElement>)_Elements).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public override string ToString() => "/" + string.Concat(_Elements.Select(e => e.Value + "/"));
	}

	public abstract class InspectionPlanBase
	{
		public Guid Uuid { get; set; }
		public PathInformation Path { get; set; }
		public Attribute[] Attributes { get; set; } = new Attribute[0];
		public string Comment { get; set; }
		public int Version { get; set; }
		public DateTime Timestamp { get; set; }
		public InspectionPlanBase[] History { get; set; }
	}

	public class InspectionPlanPart : InspectionPlanBase
	{
		public DateTime CharChangeDate { get; set; }
	}

	public class InspectionPlanCharacteristic : InspectionPlanBase
	{ }

	public enum AllAttributeSelection { False, True }

	public class AttributeSelector
	{
		public AttributeSelector(AllAttributeSelection allAttributes)
		{
			AllAttributes = allAttributes;
		}

		public AttributeSelector(params ushort[] attributes)
		{
			Attributes = attributes;
		}

		public AllAttributeSelection AllAttributes { get; set; }
		public ushort[] Attributes { get; set; }
	}

	public enum ClearPartKeepEntities { Characteristics, Measurements }

	public class VersioningInformation
	{
		public Guid Uuid { get; set; }
		public PathInformation Path { get; set; }
		public int Version { get; set; }
		public DateTime Timestamp { get; set; }
		public string Comment { get; set; }
	}

	public class SimpleMeasurement
	{
		public Guid Uuid { get; set; }
		public Guid PartUuid { get; set; }
		public PathInformation PartPath { get; set; }
		public DateTime Created { get; set; }
		public DateTime LastModified { get; set; }
		public Attribute[] Attributes { get; set; } = new Attribute[0];
	}

	public class DataMeasurement : SimpleMeasurement
	{
		public DataCharacteristic[] Characteristics { get; set; } = new DataCharacteristic[0];
	}

	public class DataCharacteristic
	{
		public Guid Uuid { get; set; }
		public PathInformation Path { get; set; }
		public DataValue Value { get; set; }
	}

	public class DataValue
	{
		public Attribute[] Attributes { get; set; } = new Attribute[0];
	}

	public enum OrderDirection { Asc, Desc }

	public class Order
	{
		public Order(ushort attribute, OrderDirection direction, Entity entity)
		{
			Attribute = attribute;
			Direction = direction;
			Entity = entity;
		}

		public ushort Attribute { get; set; }
		public OrderDirection Direction { get; set; }
		public Entity Entity { get; set; }
	}

	public enum Operation { Equal, NotEqual, LessThan, LessThanOrEqual, GreaterThan, GreaterThanOrEqual, Like, IsLikeWithWildcards }

	public abstract class GenericSearchCondition
	{ }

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

	public enum AggregationMeasurementSelection { Measurements, AggregationMeasurements, All }

	public enum MeasurementDeleteBehavior { DeleteForCurrentPartOnly, DeleteDeep }

	public enum MeasurementMergeCondition { None, MeasurementsInAtLeastTwoParts, MeasurementsInAllParts }

	public enum MeasurementStatistics { None, Simple, Detailed }

	public abstract class AbstractMeasurementFilterAttributes
	{
		public Guid[] PartUuids { get; set; }
		public Guid[] MeasurementUuids { get; set; }
		public bool Deep { get; set; }
		public int LimitResult { get; set; } = -1;
		public Order[] OrderBy { get; set; }
		public GenericSearchCondition SearchCondition { get; set; }
		public AggregationMeasurementSelection AggregationMeasurements { get; set; }
		public DateTime? FromModificationDate { get; set; }
		public DateTime? ToModificationDate { get; set; }
	}

	public class MeasurementFilterAttributes : AbstractMeasurementFilterAttributes
	{
		public AttributeSelector RequestedMeasurementAttributes { get; set; }
		public ushort[] MergeAttributes { get; set; }
		public MeasurementMergeCondition MergeCondition { get; set; }
		public Guid? MergeMasterPart { get; set; }
		public MeasurementStatistics Statistics { get; set; }
	}

	public class DistinctMeasurementFilterAttributes : AbstractMeasurementFilterAttributes
	{ }

	public class MeasurementValueFilterAttributes : AbstractMeasurementFilterAttributes
	{
		public AttributeSelector RequestedMeasurementAttributes { get; set; }
		public AttributeSelector RequestedValueAttributes { get; set; }
		public Guid[] CharacteristicsUuidList { get; set; }
		public ushort[] MergeAttributes { get; set; }
	}

	/// <summary>The REST data service client as the API client library declares it.</summary>
	public interface IDataServiceRestClientBase<TFeatureMatrix>
	{
		Task<ServiceInformation> GetServiceInformation(CancellationToken cancellationToken = default);
		Task<Common.Data.InterfaceVersionRange> GetInterfaceInformation(CancellationToken cancellationToken = default);
		Task<TFeatureMatrix> GetFeatureMatrix(CancellationToken cancellationToken = default);
		Task<Configuration> GetConfiguration(CancellationToken cancellationToken = default);
		Task CreateAttributeDefinitions(Entity entity, AbstractAttributeDefinition[] definitions, CancellationToken cancellationToken = default);
		Task UpdateAttributeDefinitions(Entity entity, AbstractAttributeDefinition[] definitions, CancellationToken cancellationToken = default);
		Task DeleteAttributeDefinitions(Entity entity, ushort[] keys = null, CancellationToken cancellationToken = default);
		Task DeleteAllAttributeDefinitions(CancellationToken cancellationToken = default);
		Task<Catalog[]> GetAllCatalogs(CancellationToken cancellationToken = default);
		Task<Catalog> GetCatalog(Guid catalogUuid, CancellationToken cancellationToken = default);
		Task CreateCatalogs(Catalog[] catalogs, CancellationToken cancellationToken = default);
		Task UpdateCatalogs(Catalog[] catalogs, CancellationToken cancellationToken = default);
		Task DeleteCatalogs(Guid[] catalogUuids = null, CancellationToken cancellationToken = default);
		Task CreateCatalogEntries(Guid catalogUuid, CatalogEntry[] entries, CancellationToken cancellationToken = default);
		Task DeleteCatalogEntries(Guid catalogUuid, short[] keys = null, CancellationToken cancellationToken = default);
		Task<IEnumerable<InspectionPlanPart>> GetParts(PathInformation partPath = null, Guid[] partUuids = null, ushort? depth = null, AttributeSelector requestedPartAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default);
		Task<InspectionPlanPart> GetPartByUuid(Guid partUuid, AttributeSelector requestedPartAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default);
		Task CreateParts(InspectionPlanPart[] parts, bool versioningEnabled = false, CancellationToken cancellationToken = default);
		Task UpdateParts(InspectionPlanPart[] parts, bool versioningEnabled = false, CancellationToken cancellationToken = default);
		Task DeleteParts(PathInformation partPath, CancellationToken cancellationToken = default);
		Task DeleteParts(Guid[] partUuids, CancellationToken cancellationToken = default);
		Task ClearPart(Guid partUuid, IEnumerable<ClearPartKeepEntities> clearPartKeepEntities = null, CancellationToken cancellationToken = default);
		Task<IEnumerable<InspectionPlanCharacteristic>> GetCharacteristics(PathInformation partPath = null, ushort? depth = null, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default);
		Task<IEnumerable<InspectionPlanCharacteristic>> GetCharacteristicsByUuids(Guid[] charUuids, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default);
		Task<InspectionPlanCharacteristic> GetCharacteristicByUuid(Guid charUuid, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default);
		Task CreateCharacteristics(InspectionPlanCharacteristic[] characteristics, bool versioningEnabled = false, CancellationToken cancellationToken = default);
		Task UpdateCharacteristics(InspectionPlanCharacteristic[] characteristics, bool versioningEnabled = false, CancellationToken cancellationToken = default);
		Task DeleteCharacteristics(PathInformation charPath, CancellationToken cancellationToken = default);
		Task DeleteCharacteristics(Guid[] charUuid, CancellationToken cancellationToken = default);
		Task<SimpleMeasurement[]> GetMeasurements(PathInformation partPath = null, MeasurementFilterAttributes filter = null, CancellationToken cancellationToken = default);
		Task<string[]> GetDistinctMeasurementAttributeValues(ushort key, PathInformation partPath = null, DistinctMeasurementFilterAttributes filter = null, CancellationToken cancellationToken = default);
		Task CreateMeasurements(SimpleMeasurement[] measurements, CancellationToken cancellationToken = default);
		Task UpdateMeasurements(SimpleMeasurement[] measurements, CancellationToken cancellationToken = default);
		Task DeleteMeasurementsByPartPath(PathInformation partPath = null, GenericSearchCondition filter = null, AggregationMeasurementSelection aggregation = AggregationMeasurementSelection.Measurements, MeasurementDeleteBehavior deep = MeasurementDeleteBehavior.DeleteForCurrentPartOnly, CancellationToken cancellationToken = default);
		Task DeleteMeasurementsByPartUuids(Guid[] partUuids, GenericSearchCondition filter = null, AggregationMeasurementSelection aggregation = AggregationMeasurementSelection.Measurements, CancellationToken cancellationToken = default);
		Task DeleteMeasurementsByUuid(Guid[] measurementUuids, CancellationToken cancellationToken = default);
		Task<DataMeasurement[]> GetMeasurementValues(PathInformation partPath = null, MeasurementValueFilterAttributes filter = null, CancellationToken cancellationToken = default);
		Task CreateMeasurementValues(DataMeasurement[] values, CancellationToken cancellationToken = default);
		Task UpdateMeasurementValues(DataMeasurement[] values, CancellationToken cancellationToken = default);
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client
{
	/// <summary>Holds a client's authentication; the in-process clients keep none.</summary>
	public class AuthenticationContainer
	{ }
}
