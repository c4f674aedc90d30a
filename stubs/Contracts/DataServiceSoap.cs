// Stand-in for the SOAP data service's message types (DataService.Soap).
using System;

namespace DataService.Soap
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

	public class Attribute
	{
		public Attribute(ushort key, string value)
		{
			Key = key;
			Value = value;
		}

		public ushort Key { get; set; }
		public string Value { get; set; }
	}

	/// <summary>An attribute definition; with a catalogue, its values are the keys of that catalogue's entries.</summary>
	public class AttributeDefinition
	{
		public ushort Key { get; set; }
		public string Description { get; set; }
		public AttributeType Type { get; set; }
		public ushort Length { get; set; }
		public bool QueryEfficient { get; set; }
		public Guid? Catalogue { get; set; }
	}

	public class Configuration
	{
		public AttributeDefinition[] PartAttributes { get; set; }
		public AttributeDefinition[] CharacteristicAttributes { get; set; }
		public AttributeDefinition[] MeasurementAttributes { get; set; }
		public AttributeDefinition[] ValueAttributes { get; set; }
		public AttributeDefinition[] CatalogAttributes { get; set; }
	}

	public class ConfigurationEntry
	{
		public Entity Entity { get; set; }
		public AttributeDefinition Definition { get; set; }
	}

	public class ConfigurationUpdateChanges
	{
		public ConfigurationEntry[] Insert { get; set; }
		public ConfigurationEntry[] Update { get; set; }
		public ConfigurationEntry[] Delete { get; set; }
	}

	public class CatalogEntry
	{
		public short Key { get; set; }
		public Attribute[] Attributes { get; set; }
	}

	public class Catalog
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public ushort[] ValidAttributes { get; set; }
		public CatalogEntry[] CatalogEntries { get; set; }
	}

	/// <summary>The catalogues to find; none means all.</summary>
	public class CatalogueSearchCriteria
	{
		public Guid[] CatalogueRestriction { get; set; }
	}

	/// <summary>Catalogues to insert with their entries; to update (name, valid attributes, and the entries given are added or replaced); to delete.</summary>
	public class CatalogueChanges
	{
		public Catalog[] Insert { get; set; }
		public Catalog[] Update { get; set; }
		public Guid[] Delete { get; set; }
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

	public abstract class InspectionPlanBase
	{
		public Guid Uuid { get; set; }

		/// <summary>The path's elements from the top.</summary>
		public PathElement[] Path { get; set; }

		public Attribute[] Attributes { get; set; }
		public string Comment { get; set; }
		public int Version { get; set; }
		public DateTime Timestamp { get; set; }
		public InspectionPlanBase[] History { get; set; }
	}

	public class InspectionPlanPart : InspectionPlanBase
	{ }

	public class InspectionPlanCharacteristic : InspectionPlanBase
	{ }

	public enum RestrictToEntity { All, Parts, Characteristics }

	/// <summary>The entities below the start path (the root when unset) down to the depth; requested attributes unset means all.</summary>
	public class InspectionPlanSearchCriteria
	{
		public PathElement[] StartPath { get; set; }
		public ushort Depth { get; set; } = ushort.MaxValue;
		public Guid[] UuidRestriction { get; set; }
		public RestrictToEntity RestrictToEntity { get; set; }
		public bool WithHistory { get; set; }
		public ushort[] RequestedPartAttributes { get; set; }
		public ushort[] RequestedCharacteristicAttributes { get; set; }
	}

	/// <summary>Entities to insert, to update (a changed path renames or moves), and to delete by uuid.</summary>
	public class InspectionPlanChanges
	{
		public InspectionPlanBase[] Insert { get; set; }
		public InspectionPlanBase[] Update { get; set; }
		public Guid[] Delete { get; set; }
		public bool VersioningEnabled { get; set; }
	}

	public class SimpleMeasurement
	{
		public Guid Uuid { get; set; }
		public Guid PartUuid { get; set; }
		public PathElement[] PartPath { get; set; }
		public DateTime Created { get; set; }
		public DateTime LastModified { get; set; }
		public Attribute[] Attributes { get; set; }
	}

	public class DataCharacteristic
	{
		public Guid Uuid { get; set; }
		public PathElement[] Path { get; set; }

		/// <summary>The attributes of the value.</summary>
		public Attribute[] Value { get; set; }
	}

	public class DataMeasurement : SimpleMeasurement
	{
		public DataCharacteristic[] Characteristics { get; set; }
	}

	/// <summary>Like takes the wildcards '%' and '_'.</summary>
	public enum Operation { Equal, NotEqual, LessThan, LessThanOrEquals, GreaterThan, GreaterThanOrEquals, Like }

	public class AttributeCondition
	{
		public ushort Attribute { get; set; }
		public Operation Operation { get; set; }
		public string Value { get; set; }
	}

	public enum OrderDirection { Ascending, Descending }

	public class Order
	{
		public ushort Attribute { get; set; }
		public OrderDirection Direction { get; set; }
	}

	/// <summary>
	/// The measurements of the part at the path (with Deep, of those below it too), of the parts and with the uuids given (none means no restriction),
	/// that fulfil every condition; in the order given, at most the limit (negative: no limit).
	/// </summary>
	public abstract class MeasurementFilter
	{
		public PathElement[] PartPath { get; set; }
		public bool Deep { get; set; }
		public Guid[] PartUuids { get; set; }
		public Guid[] MeasurementUuids { get; set; }
		public AttributeCondition[] Conditions { get; set; }
		public Order[] Order { get; set; }
		public int LimitResult { get; set; } = -1;
	}

	/// <summary>Requested attributes unset means all.</summary>
	public class MeasurementSearchCriteria : MeasurementFilter
	{
		public ushort[] RequestedMeasurementAttributes { get; set; }
	}

	public class DistinctMeasurementAttributeValueSearchCriteria : MeasurementFilter
	{
		public ushort Attribute { get; set; }
	}

	/// <summary>Requested attributes unset means all; no characteristics means the values of all.</summary>
	public class DataSearchCriteria : MeasurementFilter
	{
		public ushort[] RequestedMeasurementAttributes { get; set; }
		public ushort[] RequestedValueAttributes { get; set; }
		public Guid[] CharacteristicUuids { get; set; }
	}

	public enum MeasurementStatistics { None, Simple, Detailed }

	/// <summary>New measurements without values.</summary>
	public class MeasurementChanges
	{
		public SimpleMeasurement[] Insert { get; set; }
	}

	/// <summary>Measurements to insert with values, to update with values (they replace the values), and to update without touching the values.</summary>
	public class DataChanges
	{
		public DataMeasurement[] Insert { get; set; }
		public DataMeasurement[] Update { get; set; }
		public SimpleMeasurement[] MeasurementUpdate { get; set; }
	}

	/// <summary>These measurements and those of these parts; neither means all.</summary>
	public class DataDeleteCriteria
	{
		public Guid[] MeasurementUuids { get; set; }
		public Guid[] PartUuids { get; set; }
	}
}
