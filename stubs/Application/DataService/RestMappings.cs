// Stand-in for the data backend's REST mappings (the *.Mappings namespaces of Backend.Application.AppServices.DataService): API data types to domain types and back.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Attributes.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Common.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Paths;
using DomainAttribute = Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes.Attribute;
using DomainConfiguration = Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration.Configuration;
using RestApi = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Attributes.Mappings
{
	public static class AttributeMappingExtensions
	{
		public static DomainAttribute[] FromRest(this RestApi.Attribute[] attributes) => attributes?.Select(a => new DomainAttribute(a.Key, a.Value)).ToArray() ?? new DomainAttribute[0];

		public static RestApi.Attribute[] ToRest(this DomainAttribute[] attributes) => attributes?.Select(a => new RestApi.Attribute(a.Key, a.Value)).ToArray() ?? new RestApi.Attribute[0];

		/// <summary>All attributes, or those listed (none when none are listed); no selector stays no selector.</summary>
		public static AttributeSelector FromRest(this RestApi.AttributeSelector selector)
		{
			if (selector == null)
				return null;
			return selector.AllAttributes == RestApi.AllAttributeSelection.True ? new AttributeSelector(AllAttributeSelection.All) : new AttributeSelector(selector.Attributes ?? new ushort[0]);
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Common.Mappings
{
	public static class PathInformationMappingExtensions
	{
		public static PathInformation FromRest(this RestApi.PathInformation path) => path == null ? null : new PathInformation(path.Select(e => new PathElement((InspectionPlanEntity)e.Type, e.Value)).ToArray());

		public static PathInformation[] FromRest(this RestApi.PathInformation[] paths) => paths?.Select(p => p.FromRest()).ToArray();

		public static RestApi.PathInformation ToRest(this PathInformation path) => path == null ? null : new RestApi.PathInformation(path.Select(e => new RestApi.PathElement((RestApi.InspectionPlanEntity)e.Type, e.Value)).ToArray());
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration.Mappings
{
	public static class ConfigurationMappingExtensions
	{
		public static Entity FromRest(this RestApi.Entity entity) => (Entity)entity;

		public static RestApi.Entity ToRest(this Entity entity) => entity == Entity.MeasurementHistory ? RestApi.Entity.Measurement : (RestApi.Entity)entity;

		public static AbstractAttributeDefinition FromRest(this RestApi.AbstractAttributeDefinition definition)
		{
			AbstractAttributeDefinition result;
			switch (definition)
			{
				case null: return null;
				case RestApi.AttributeDefinition d: result = new AttributeDefinition { Type = (AttributeType)d.Type, Length = d.Length }; break;
				case RestApi.CatalogAttributeDefinition c: result = new CatalogAttributeDefinition { Catalog = c.Catalog }; break;
				default: throw new NotSupportedException(definition.GetType().Name);
			}

			result.Key = definition.Key;
			result.Description = definition.Description;
			result.QueryEfficient = definition.QueryEfficient;
			return result;
		}

		public static RestApi.AbstractAttributeDefinition ToRest(this AbstractAttributeDefinition definition)
		{
			RestApi.AbstractAttributeDefinition result;
			switch (definition)
			{
				case null: return null;
				case AttributeDefinition d: result = new RestApi.AttributeDefinition { Type = (RestApi.AttributeType)d.Type, Length = d.Length }; break;
				case CatalogAttributeDefinition c: result = new RestApi.CatalogAttributeDefinition { Catalog = c.Catalog }; break;
				default: throw new NotSupportedException(definition.GetType().Name);
			}

			result.Key = definition.Key;
			result.Description = definition.Description;
			result.QueryEfficient = definition.QueryEfficient;
			return result;
		}

		public static DomainConfiguration FromRest(this RestApi.Configuration configuration)
		{
			if (configuration == null)
				return null;
			var result = new DomainConfiguration();
			var rest = new[] { configuration.PartAttributes, configuration.CharacteristicAttributes, configuration.MeasurementAttributes, configuration.ValueAttributes, configuration.CatalogAttributes };
			for (var i = 0; i < rest.Length; i++)
				result.SetDefinitions(DomainConfiguration.Entities[i], rest[i]?.Select(FromRest).ToArray());
			return result;
		}

		public static RestApi.Configuration ToRest(this DomainConfiguration configuration)
		{
			RestApi.AbstractAttributeDefinition[] Map(Entity entity) => configuration.GetDefinitions(entity).Select(ToRest).ToArray();
			return new RestApi.Configuration
			{
				PartAttributes = Map(Entity.Part), CharacteristicAttributes = Map(Entity.Characteristic), MeasurementAttributes = Map(Entity.Measurement),
				ValueAttributes = Map(Entity.Value), CatalogAttributes = Map(Entity.Catalog)
			};
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs.Mappings
{
	public static class CatalogEntryMappingExtensions
	{
		public static CatalogEntry FromRest(this RestApi.CatalogEntry entry) => new CatalogEntry(entry.Key) { Attributes = entry.Attributes.FromRest() };

		public static RestApi.CatalogEntry ToRest(this CatalogEntry entry) => new RestApi.CatalogEntry { Key = entry.Key, Attributes = entry.Attributes.ToRest() };
	}

	public static class CatalogMappingExtensions
	{
		public static Catalog FromRest(this RestApi.Catalog catalog) => new Catalog
		{
			Uuid = catalog.Uuid, Name = catalog.Name, ValidAttributes = catalog.ValidAttributes ?? new ushort[0],
			CatalogEntries = catalog.CatalogEntries?.Select(CatalogEntryMappingExtensions.FromRest).ToArray() ?? new CatalogEntry[0]
		};

		public static Catalog[] FromRest(this IEnumerable<RestApi.Catalog> catalogs) => catalogs?.Select(c => c.FromRest()).ToArray() ?? new Catalog[0];

		public static RestApi.Catalog ToRest(this Catalog catalog) => new RestApi.Catalog
		{
			Uuid = catalog.Uuid, Name = catalog.Name, ValidAttributes = catalog.ValidAttributes, CatalogEntries = catalog.CatalogEntries.Select(CatalogEntryMappingExtensions.ToRest).ToArray()
		};
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan.Mappings
{
	public static class InspectionPlanBaseMappingExtensions
	{
		public static InspectionPlanBase FromRest(RestApi.InspectionPlanBase item)
		{
			switch (item)
			{
				case null: return null;
				case RestApi.InspectionPlanPart part: return part.FromRest();
				case RestApi.InspectionPlanCharacteristic characteristic: return characteristic.FromRest();
				default: throw new NotSupportedException(item.GetType().Name);
			}
		}

		public static RestApi.InspectionPlanBase ToRest(InspectionPlanBase item)
		{
			switch (item)
			{
				case null: return null;
				case InspectionPlanPart part: return part.ToRest();
				case InspectionPlanCharacteristic characteristic: return characteristic.ToRest();
				default: throw new NotSupportedException(item.GetType().Name);
			}
		}
	}

	public static class InspectionPlanMappingExtensions
	{
		public static InspectionPlanPart FromRest(this RestApi.InspectionPlanPart part) => Fill(new InspectionPlanPart { CharChangeDate = part.CharChangeDate }, part);

		public static InspectionPlanCharacteristic FromRest(this RestApi.InspectionPlanCharacteristic characteristic) => Fill(new InspectionPlanCharacteristic(), characteristic);

		public static RestApi.InspectionPlanPart ToRest(this InspectionPlanPart part) => Fill(new RestApi.InspectionPlanPart { CharChangeDate = part.CharChangeDate }, part);

		public static RestApi.InspectionPlanCharacteristic ToRest(this InspectionPlanCharacteristic characteristic) => Fill(new RestApi.InspectionPlanCharacteristic(), characteristic);

		public static InspectionPlanClearPartKeepEntities FromRest(this RestApi.ClearPartKeepEntities keep) => (InspectionPlanClearPartKeepEntities)keep;

		private static T Fill<T>(T target, RestApi.InspectionPlanBase source) where T : InspectionPlanBase
		{
			target.Uuid = source.Uuid;
			target.Path = source.Path.FromRest();
			target.Attributes = source.Attributes.FromRest();
			target.Comment = source.Comment;
			target.Version = source.Version;
			target.Timestamp = source.Timestamp;
			target.History = source.History?.Select(InspectionPlanBaseMappingExtensions.FromRest).ToArray();
			return target;
		}

		private static T Fill<T>(T target, InspectionPlanBase source) where T : RestApi.InspectionPlanBase
		{
			target.Uuid = source.Uuid;
			target.Path = source.Path.ToRest();
			target.Attributes = source.Attributes.ToRest();
			target.Comment = source.Comment;
			target.Version = source.Version;
			target.Timestamp = source.Timestamp;
			target.History = source.History?.Select(InspectionPlanBaseMappingExtensions.ToRest).ToArray();
			return target;
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements.Mappings
{
	public static class MeasurementMappingExtensions
	{
		internal static T Fill<T>(T target, RestApi.SimpleMeasurement source) where T : SimpleMeasurement
		{
			target.Uuid = source.Uuid;
			target.PartUuid = source.PartUuid;
			target.PartPath = source.PartPath.FromRest();
			target.Created = source.Created;
			target.LastModified = source.LastModified;
			target.Attributes = source.Attributes.FromRest();
			return target;
		}

		internal static T Fill<T>(T target, SimpleMeasurement source) where T : RestApi.SimpleMeasurement
		{
			target.Uuid = source.Uuid;
			target.PartUuid = source.PartUuid;
			target.PartPath = source.PartPath.ToRest();
			target.Created = source.Created;
			target.LastModified = source.LastModified;
			target.Attributes = source.Attributes.ToRest();
			return target;
		}

		public static SimpleMeasurement FromRest(this RestApi.SimpleMeasurement measurement) => Fill(new SimpleMeasurement(), measurement);

		public static RestApi.SimpleMeasurement ToRest(this SimpleMeasurement measurement) => Fill(new RestApi.SimpleMeasurement(), measurement);

		public static AggregationMeasurementSelection FromRest(this RestApi.AggregationMeasurementSelection aggregation) => (AggregationMeasurementSelection)aggregation;

		public static MeasurementDeleteBehavior FromRest(this RestApi.MeasurementDeleteBehavior behavior) =>
			behavior == RestApi.MeasurementDeleteBehavior.DeleteDeep ? MeasurementDeleteBehavior.Deep : MeasurementDeleteBehavior.OnlySelectedTarget;

		/// <summary>The filter with each attribute's type taken from the configuration.</summary>
		public static DataSearchCondition ToDataSearchCondition(this GenericSearchCondition condition, DomainConfiguration configuration)
		{
			switch (condition)
			{
				case null: return null;
				case GenericSearchAnd and: return new DataSearchAnd(and.Conditions.Select(c => c.ToDataSearchCondition(configuration)).ToArray());
				case GenericSearchAttributeCondition c:
					var type = (configuration?.GetDefinition(c.Attribute) as AttributeDefinition)?.Type;
					return new DataSearchAttributeCondition { Attribute = c.Attribute, Operation = c.Operation, Value = c.Value, Type = type };
				default: throw new NotSupportedException(condition.GetType().Name);
			}
		}

		/// <summary>The filter without the configuration: the values tell how they compare.</summary>
		public static MeasurementSearchCondition ToMeasurementSearchCondition(this GenericSearchCondition condition) => condition.ToDataSearchCondition(null).ToMeasurementSearchCondition();

		public static MeasurementSearchCondition ToMeasurementSearchCondition(this DataSearchCondition condition)
		{
			switch (condition)
			{
				case null: return null;
				case DataSearchAnd and: return new MeasurementSearchAnd(and.Conditions.Select(c => c.ToMeasurementSearchCondition()).ToArray());
				case DataSearchAttributeCondition c: return new MeasurementSearchAttributeCondition { Attribute = c.Attribute, Operation = c.Operation, Value = c.Value, Type = c.Type };
				default: throw new NotSupportedException(condition.GetType().Name);
			}
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data.Mappings
{
	public static class DataMappingExtensions
	{
		public static DataMeasurement[] FromRest(this RestApi.DataMeasurement[] measurements) => measurements?.Select(m => MeasurementMappingExtensions.Fill(new DataMeasurement
		{
			Characteristics = m.Characteristics?.Select(c => new DataCharacteristic { Uuid = c.Uuid, Path = c.Path.FromRest(), Value = new DataValue { Attributes = (c.Value?.Attributes).FromRest() } }).ToArray() ?? new DataCharacteristic[0]
		}, m)).ToArray();

		public static RestApi.DataMeasurement[] ToRest(this DataMeasurement[] measurements) => measurements?.Select(m => MeasurementMappingExtensions.Fill(new RestApi.DataMeasurement
		{
			Characteristics = m.Characteristics.Select(c => new RestApi.DataCharacteristic { Uuid = c.Uuid, Path = c.Path.ToRest(), Value = new RestApi.DataValue { Attributes = (c.Value?.Attributes).ToRest() } }).ToArray()
		}, m)).ToArray();
	}
}
