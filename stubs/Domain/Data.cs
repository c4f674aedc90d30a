// Stand-in for the server's domain model of quality data: attributes, paths, inspection plan, measurements and values, catalogs, configuration.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Paths;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data
{
	public enum Entity { Part, Characteristic, Measurement, Value, Catalog, MeasurementHistory }

	/// <summary>Attribute keys with a fixed meaning.</summary>
	public static class WellKnownKeys
	{
		public const ushort MeasuredValue = 1;
		public const ushort MeasuringTime = 4;
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes
{
	/// <summary>One attribute value; attributes are immutable, so items can share them.</summary>
	public sealed class Attribute
	{
		public Attribute(ushort key, string value)
		{
			Key = key;
			Value = value;
		}

		public ushort Key { get; }
		public string Value { get; }
		public object RawValue => Value;
		public override string ToString() => $"{Key}={Value}";
	}

	public enum AllAttributeSelection { None, All, AllAttributesReduced }

	public sealed class AttributeSelector
	{
		public AttributeSelector(AllAttributeSelection allAttributes)
		{
			AllAttributes = allAttributes;
		}

		public AttributeSelector(params ushort[] attributes)
		{
			AllAttributes = AllAttributeSelection.None;
			Attributes = attributes;
		}

		public AllAttributeSelection AllAttributes { get; }
		public ushort[] Attributes { get; }

		/// <summary>The attributes the selector lets through; no selector at all lets all through.</summary>
		public static Attribute[] Apply(AttributeSelector selector, Attribute[] attributes)
		{
			attributes = attributes ?? new Attribute[0];
			if (selector == null || selector.AllAttributes != AllAttributeSelection.None)
				return attributes.ToArray();
			return attributes.Where(a => selector.Attributes?.Contains(a.Key) == true).ToArray();
		}
	}

	public interface IAttributeItem
	{
		Attribute GetAttribute(ushort key);
	}

	public static class AttributeItemExtensions
	{
		public static string GetAttributeValue(this IAttributeItem item, ushort key) => item.GetAttribute(key)?.Value;

		public static int? GetIntAttributeValue(this IAttributeItem item, ushort key)
			=> int.TryParse(item.GetAttributeValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (int?)null;
	}

	public abstract class AttributeItem : IAttributeItem
	{
		public Attribute[] Attributes { get; set; } = new Attribute[0];
		public Attribute GetAttribute(ushort key) => Attributes?.FirstOrDefault(a => a.Key == key);
		public string GetAttributeValue(ushort key) => GetAttribute(key)?.Value;

		protected T CopyItem<T>() where T : AttributeItem
		{
			var copy = (T)MemberwiseClone();
			copy.Attributes = Attributes?.ToArray() ?? new Attribute[0];
			return copy;
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Paths
{
	public sealed class PathElement
	{
		public PathElement(InspectionPlanEntity type, string value)
		{
			Type = type;
			Value = value ?? "";
		}

		public InspectionPlanEntity Type { get; }
		public string Value { get; }
	}

	/// <summary>The path of a part or characteristic: its elements from the top. Paths are immutable and equal by their elements.</summary>
	public sealed class PathInformation : IEnumerable<PathElement>, IEquatable<PathInformation>
	{
		private readonly PathElement[] _Elements;

		public PathInformation(params PathElement[] elements)
		{
			_Elements = elements?.ToArray() ?? new PathElement[0];
		}

		public static PathInformation Root { get; } = new PathInformation();
		public int Count => _Elements.Length;
		public PathElement this[int index] => _Elements[index];
		public string Name => Count == 0 ? "" : _Elements[Count - 1].Value;
		public InspectionPlanEntity Type => Count == 0 ? InspectionPlanEntity.Part : _Elements[Count - 1].Type;
		public PathInformation ParentPath => Count == 0 ? null : Take(Count - 1);
		public string DisplayName => "/" + string.Join("/", _Elements.Select(e => e.Value));

		/// <summary>The path of the part this entity is or belongs to.</summary>
		public PathInformation ParentPartPath
		{
			get
			{
				var count = Count;
				while (count > 0 && _Elements[count - 1].Type != InspectionPlanEntity.Part)
					count--;
				return Take(count);
			}
		}

		public PathInformation Take(int count) => new PathInformation(_Elements.Take(count).ToArray());
		public bool StartsWith(PathInformation prefix) => prefix.Count <= Count && Take(prefix.Count).Equals(prefix);
		public PathInformation Append(PathElement element) => new PathInformation(_Elements.Concat(new[] { element }).ToArray());
		public PathInformation Rebase(PathInformation oldPrefix, PathInformation newPrefix) => new PathInformation(newPrefix._Elements.Concat(_Elements.Skip(oldPrefix.Count)).ToArray());
		public IEnumerator<PathElement> GetEnumerator() => ((IEnumerable<PathElement>)_Elements).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public bool Equals(PathInformation other) => other != null && ToString() == other.ToString();
		public override bool Equals(object obj) => Equals(obj as PathInformation);
		public override int GetHashCode() => ToString().GetHashCode();
		public override string ToString() => PathHelper.PathInformation2RoundtripString(this);
	}

	public static class PathHelper
	{
		/// <summary>The element types, then the escaped names, e.g. "PPC:/part/sub/char/".</summary>
		public static string PathInformation2RoundtripString(PathInformation path)
		{
			if (path == null)
				return null;
			var types = new string(path.Select(e => e.Type == InspectionPlanEntity.Part ? 'P' : 'C').ToArray());
			return types + ":/" + string.Concat(path.Select(e => e.Value.Replace("\\", "\\\\").Replace("/", "\\/") + "/"));
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan
{
	public enum InspectionPlanEntity { Part, Characteristic }

	public abstract class InspectionPlanBase : AttributeItem
	{
		public Guid Uuid { get; set; }
		public PathInformation Path { get; set; }
		public string Comment { get; set; }
		public int Version { get; set; }
		public DateTime Timestamp { get; set; }

		/// <summary>The earlier versions, oldest first, when they were asked for.</summary>
		public InspectionPlanBase[] History { get; set; }

		public InspectionPlanEntity EntityType => this is InspectionPlanCharacteristic ? InspectionPlanEntity.Characteristic : InspectionPlanEntity.Part;

		public InspectionPlanBase Clone()
		{
			var copy = CopyItem<InspectionPlanBase>();
			copy.History = History?.Select(h => h.Clone()).ToArray();
			return copy;
		}
	}

	public class SimplePart : InspectionPlanBase
	{
		public DateTime CharChangeDate { get; set; }
	}

	public class InspectionPlanPart : SimplePart
	{ }

	public class InspectionPlanCharacteristic : InspectionPlanBase
	{ }
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements
{
	public class SimpleMeasurement : AttributeItem
	{
		public Guid Uuid { get; set; }
		public Guid PartUuid { get; set; }
		public PathInformation PartPath { get; set; }
		public DateTime Created { get; set; }
		public DateTime LastModified { get; set; }

		/// <summary>The measurement time (attribute 4).</summary>
		public DateTime? Time => DateTime.TryParse(GetAttributeValue(WellKnownKeys.MeasuringTime), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time) ? time : (DateTime?)null;

		public DateTime TimeOrCreationDate => Time ?? Created;
	}

	/// <summary>A measurement without values.</summary>
	public class EmptyMeasurement : SimpleMeasurement
	{ }
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data
{
	public class DataMeasurement : Measurements.SimpleMeasurement
	{
		public DataCharacteristic[] Characteristics { get; set; } = new DataCharacteristic[0];

		public DataMeasurement Clone()
		{
			var copy = CopyItem<DataMeasurement>();
			copy.Characteristics = Characteristics.Select(c => new DataCharacteristic { Uuid = c.Uuid, Path = c.Path, Value = c.Value?.Clone() }).ToArray();
			return copy;
		}
	}

	public class DataCharacteristic
	{
		public Guid Uuid { get; set; }
		public PathInformation Path { get; set; }
		public DataValue Value { get; set; }
	}

	public class DataValue : AttributeItem
	{
		/// <summary>The measured value (attribute 1).</summary>
		public double? MeasuredValue => double.TryParse(GetAttributeValue(WellKnownKeys.MeasuredValue), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : (double?)null;

		public DataValue Clone() => CopyItem<DataValue>();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs
{
	public class SimpleCatalog
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
	}

	public class Catalog : SimpleCatalog
	{
		public ushort[] ValidAttributes { get; set; } = new ushort[0];
		public CatalogEntry[] CatalogEntries { get; set; } = new CatalogEntry[0];

		public Catalog Clone() => new Catalog { Uuid = Uuid, Name = Name, ValidAttributes = ValidAttributes?.ToArray(), CatalogEntries = CatalogEntries.Select(e => e.Clone()).ToArray() };
	}

	public class CatalogEntry : AttributeItem
	{
		public CatalogEntry(short key)
		{
			Key = key;
		}

		public short Key { get; set; }
		public CatalogEntry Clone() => CopyItem<CatalogEntry>();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs
{
	/// <summary>Catalogs by uuid, with their entries by key.</summary>
	public class CatalogCollection
	{
		private readonly Dictionary<Guid, Catalog> _Catalogs;

		public CatalogCollection(IEnumerable<Catalog> catalogs)
		{
			_Catalogs = catalogs.ToDictionary(c => c.Uuid);
		}

		public CatalogEntry this[Guid catalogUuid, short entryKey] => _Catalogs.TryGetValue(catalogUuid, out var catalog) ? catalog.CatalogEntries.FirstOrDefault(e => e.Key == entryKey) : null;
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration
{
	public enum AttributeType { AlphaNumeric, Integer, Float, DateTime }

	public abstract class AbstractAttributeDefinition
	{
		public ushort Key { get; set; }
		public string Description { get; set; }
		public bool QueryEfficient { get; set; }
		public AbstractAttributeDefinition Clone() => (AbstractAttributeDefinition)MemberwiseClone();
	}

	public class AttributeDefinition : AbstractAttributeDefinition
	{
		public AttributeType Type { get; set; }
		public ushort Length { get; set; }
	}

	public class CatalogAttributeDefinition : AbstractAttributeDefinition
	{
		public Guid Catalog { get; set; }
	}

	/// <summary>The attribute definitions of the database, per entity.</summary>
	public class Configuration
	{
		public static readonly Entity[] Entities = { Entity.Part, Entity.Characteristic, Entity.Measurement, Entity.Value, Entity.Catalog };

		private readonly Dictionary<Entity, AbstractAttributeDefinition[]> _Definitions = Entities.ToDictionary(e => e, e => new AbstractAttributeDefinition[0]);

		public IEnumerable<AbstractAttributeDefinition> AllAttributes => Entities.SelectMany(GetDefinitions);

		public AbstractAttributeDefinition[] GetDefinitions(Entity entity) => _Definitions[entity == Entity.MeasurementHistory ? Entity.Measurement : entity];
		public void SetDefinitions(Entity entity, AbstractAttributeDefinition[] definitions) => _Definitions[entity == Entity.MeasurementHistory ? Entity.Measurement : entity] = definitions ?? new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition GetDefinition(Entity entity, ushort key) => GetDefinitions(entity).FirstOrDefault(d => d.Key == key);
		public AbstractAttributeDefinition GetDefinition(ushort key) => AllAttributes.FirstOrDefault(d => d.Key == key);
		public Entity? GetTypeForKey(ushort key) => Entities.Where(e => GetDefinition(e, key) != null).Select(e => (Entity?)e).FirstOrDefault();

		public Configuration Clone()
		{
			var copy = new Configuration();
			foreach (var entity in Entities)
				copy.SetDefinitions(entity, GetDefinitions(entity).Select(d => d.Clone()).ToArray());
			return copy;
		}
	}
}
