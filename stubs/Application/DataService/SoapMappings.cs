// Stand-in for the data backend's SOAP mappings: SOAP message types to the backend's requests and domain types, and back.
using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Common.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements;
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
using Soap = DataService.Soap;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService
{
	public partial class ServiceInformation
	{
		public static Soap.ServiceInformation ToSoap(ServiceInformation information) => new Soap.ServiceInformation
		{
			Version = information.Version, SecurityEnabled = information.SecurityEnabled,
			PartCount = information.PartCount, CharacteristicCount = information.CharacteristicCount, MeasurementCount = information.MeasurementCount, ValueCount = information.ValueCount,
			InspectionPlanTimestamp = information.InspectionPlanTimestamp, MeasurementTimestamp = information.MeasurementTimestamp,
			ConfigurationTimestamp = information.ConfigurationTimestamp, CatalogTimestamp = information.CatalogTimestamp
		};
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Common.Mappings
{
	public static class SoapMappingExtensions
	{
		internal static DomainAttribute[] FromSoap(this Soap.Attribute[] attributes) => attributes?.Select(a => new DomainAttribute(a.Key, a.Value)).ToArray() ?? new DomainAttribute[0];

		internal static Soap.Attribute[] ToSoap(this DomainAttribute[] attributes) => attributes?.Select(a => new Soap.Attribute(a.Key, a.Value)).ToArray();

		internal static PathInformation FromSoap(this Soap.PathElement[] path) => path == null ? null : new PathInformation(path.Select(e => new PathElement((InspectionPlanEntity)e.Type, e.Value)).ToArray());

		internal static Soap.PathElement[] ToSoap(this PathInformation path) => path?.Select(e => new Soap.PathElement((Soap.InspectionPlanEntity)e.Type, e.Value)).ToArray();

		internal static AttributeSelector Selector(ushort[] keys) => keys == null ? null : new AttributeSelector(keys);

		internal static AbstractAttributeDefinition FromSoap(this Soap.AttributeDefinition definition)
		{
			if (definition == null)
				return null;
			AbstractAttributeDefinition result = definition.Catalogue is Guid catalogue
				? new CatalogAttributeDefinition { Catalog = catalogue }
				: new AttributeDefinition { Type = (AttributeType)definition.Type, Length = definition.Length };
			result.Key = definition.Key;
			result.Description = definition.Description;
			result.QueryEfficient = definition.QueryEfficient;
			return result;
		}

		internal static Soap.AttributeDefinition ToSoap(this AbstractAttributeDefinition definition) => new Soap.AttributeDefinition
		{
			Key = definition.Key, Description = definition.Description, QueryEfficient = definition.QueryEfficient,
			Type = (Soap.AttributeType)((definition as AttributeDefinition)?.Type ?? AttributeType.Integer), Length = (definition as AttributeDefinition)?.Length ?? 0,
			Catalogue = (definition as CatalogAttributeDefinition)?.Catalog
		};

		internal static CatalogEntry[] FromSoap(this Soap.CatalogEntry[] entries) => entries?.Select(e => new CatalogEntry(e.Key) { Attributes = e.Attributes.FromSoap() }).ToArray();

		internal static Catalog FromSoap(this Soap.Catalog catalog) => new Catalog
		{
			Uuid = catalog.Uuid, Name = catalog.Name, ValidAttributes = catalog.ValidAttributes ?? new ushort[0], CatalogEntries = catalog.CatalogEntries.FromSoap() ?? new CatalogEntry[0]
		};

		internal static InspectionPlanBase FromSoap(this Soap.InspectionPlanBase item)
		{
			if (item == null)
				return null;
			InspectionPlanBase result = item is Soap.InspectionPlanCharacteristic ? new InspectionPlanCharacteristic() : (InspectionPlanBase)new InspectionPlanPart();
			result.Uuid = item.Uuid;
			result.Path = item.Path.FromSoap();
			result.Attributes = item.Attributes.FromSoap();
			result.Comment = item.Comment;
			result.Version = item.Version;
			result.Timestamp = item.Timestamp;
			result.History = item.History?.Select(FromSoap).ToArray();
			return result;
		}

		internal static T Fill<T>(T target, Soap.SimpleMeasurement source) where T : SimpleMeasurement
		{
			target.Uuid = source.Uuid;
			target.PartUuid = source.PartUuid;
			target.PartPath = source.PartPath.FromSoap();
			target.Created = source.Created;
			target.LastModified = source.LastModified;
			target.Attributes = source.Attributes.FromSoap();
			return target;
		}

		private static T Fill<T>(T target, SimpleMeasurement source) where T : Soap.SimpleMeasurement
		{
			target.Uuid = source.Uuid;
			target.PartUuid = source.PartUuid;
			target.PartPath = source.PartPath.ToSoap();
			target.Created = source.Created;
			target.LastModified = source.LastModified;
			target.Attributes = source.Attributes.ToSoap();
			return target;
		}

		internal static DataMeasurement FromSoap(this Soap.DataMeasurement measurement) => Fill(new DataMeasurement
		{
			Characteristics = measurement.Characteristics?.Select(c => new DataCharacteristic { Uuid = c.Uuid, Path = c.Path.FromSoap(), Value = new DataValue { Attributes = c.Value.FromSoap() } }).ToArray() ?? new DataCharacteristic[0]
		}, measurement);

		internal static DataSearchPath SearchPath(Soap.MeasurementFilter filter) => filter.PartPath == null ? null : new DataSearchPath(filter.Deep, filter.PartPath.FromSoap());

		internal static Order[] Ordering(Soap.MeasurementFilter filter) => filter.Order?.Select(o =>
			new Order(o.Attribute, o.Direction == Soap.OrderDirection.Ascending ? OrderDirection.Ascending : OrderDirection.Descending, Entity.Measurement)).ToArray();

		/// <summary>All the filter's conditions; the values tell how they compare.</summary>
		internal static MeasurementSearchCondition Conditions(Soap.MeasurementFilter filter) => filter.Conditions == null || filter.Conditions.Length == 0 ? null
			: new MeasurementSearchAnd(filter.Conditions.Select(c => new MeasurementSearchAttributeCondition { Attribute = c.Attribute, Operation = (Operation)c.Operation, Value = c.Value }).ToArray());

		public static Soap.Configuration ToSoap(this DomainConfiguration configuration)
		{
			Soap.AttributeDefinition[] Map(Entity entity) => configuration.GetDefinitions(entity).Select(ToSoap).ToArray();
			return new Soap.Configuration
			{
				PartAttributes = Map(Entity.Part), CharacteristicAttributes = Map(Entity.Characteristic), MeasurementAttributes = Map(Entity.Measurement),
				ValueAttributes = Map(Entity.Value), CatalogAttributes = Map(Entity.Catalog)
			};
		}

		public static Soap.Catalog ToSoap(this Catalog catalog) => new Soap.Catalog
		{
			Uuid = catalog.Uuid, Name = catalog.Name, ValidAttributes = catalog.ValidAttributes?.ToArray(),
			CatalogEntries = catalog.CatalogEntries.Select(e => new Soap.CatalogEntry { Key = e.Key, Attributes = e.Attributes.ToSoap() }).ToArray()
		};

		public static Soap.InspectionPlanBase ToSoap(this InspectionPlanBase item)
		{
			if (item == null)
				return null;
			Soap.InspectionPlanBase result = item is InspectionPlanCharacteristic ? new Soap.InspectionPlanCharacteristic() : (Soap.InspectionPlanBase)new Soap.InspectionPlanPart();
			result.Uuid = item.Uuid;
			result.Path = item.Path.ToSoap();
			result.Attributes = item.Attributes.ToSoap();
			result.Comment = item.Comment;
			result.Version = item.Version;
			result.Timestamp = item.Timestamp;
			result.History = item.History?.Select(ToSoap).ToArray();
			return result;
		}

		public static Soap.SimpleMeasurement ToSoap(this SimpleMeasurement measurement) => Fill(new Soap.SimpleMeasurement(), measurement);

		public static Soap.DataMeasurement ToSoap(this DataMeasurement measurement) => Fill(new Soap.DataMeasurement
		{
			Characteristics = measurement.Characteristics.Select(c => new Soap.DataCharacteristic { Uuid = c.Uuid, Path = c.Path.ToSoap(), Value = (c.Value?.Attributes).ToSoap() }).ToArray()
		}, measurement);

		public static Measurements.MeasurementStatistics FromSoap(this Soap.MeasurementStatistics statistics) => (Measurements.MeasurementStatistics)(int)statistics;
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration
{
	public partial class ConfigurationUpdateChanges
	{
		public static ConfigurationUpdateChanges FromSoap(Soap.ConfigurationUpdateChanges changes)
		{
			ConfigurationChangeEntry[] Map(Soap.ConfigurationEntry[] entries) => entries?.Select(e => new ConfigurationChangeEntry((Entity)e.Entity, e.Definition.FromSoap())).ToArray();
			return new ConfigurationUpdateChanges { Insert = Map(changes.Insert), Update = Map(changes.Update), Delete = Map(changes.Delete) };
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs
{
	public partial class CatalogueSearchCriteria
	{
		public static CatalogueSearchCriteria FromSoap(Soap.CatalogueSearchCriteria criteria) => new CatalogueSearchCriteria { CatalogueRestriction = criteria?.CatalogueRestriction };
	}

	public partial class CatalogueChanges
	{
		public static CatalogueChanges FromSoap(Soap.CatalogueChanges changes) => new CatalogueChanges
		{
			DeleteCatalogue = changes.Delete?.Select(u => new CatalogueDeleteChanges { Catalogue = u }).ToArray(),
			CreateCatalogue = changes.Insert?.Select(c => new CatalogueCreateChanges { Catalog = c.FromSoap() }).ToArray(),
			AppendToCatalogue = changes.Insert?.Select(c => new CatalogueAppendToCatalogue { ToCatalogue = c.Uuid, CatalogEntries = c.CatalogEntries.FromSoap() }).ToArray(),
			UpdateCatalogue = changes.Update?.Select(c => new CatalogueUpdateChanges { Catalog = c.FromSoap() }).ToArray(),
			Update = changes.Update == null ? null : new[]
			{
				new CatalogueSimpleChanges { CatalogueEntries = changes.Update.Select(c => new CatalogueEntrySimpleChanges { Catalogue = c.Uuid, CatalogEntries = c.CatalogEntries.FromSoap() }).ToArray() }
			}
		};
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan
{
	public partial class InspectionPlanSearchCriteria
	{
		public static InspectionPlanSearchCriteria FromSoap(Soap.InspectionPlanSearchCriteria criteria) => new InspectionPlanSearchCriteria
		{
			StartPath = criteria.StartPath.FromSoap(), Depth = criteria.Depth, UuidRestriction = criteria.UuidRestriction, WithHistory = criteria.WithHistory,
			RestrictToEntity = (RestrictToEntityType)criteria.RestrictToEntity, RestrictToEntitySpecified = true,
			RequestedPartAttributes = SoapMappingExtensions.Selector(criteria.RequestedPartAttributes), RequestedCharacteristicAttributes = SoapMappingExtensions.Selector(criteria.RequestedCharacteristicAttributes)
		};
	}

	public partial class InspectionPlanChanges
	{
		public static InspectionPlanChanges FromSoap(Soap.InspectionPlanChanges changes) => new InspectionPlanChanges
		{
			Insert = changes.Insert?.Select(SoapMappingExtensions.FromSoap).ToArray(), Update = changes.Update?.Select(SoapMappingExtensions.FromSoap).ToArray(),
			DeleteByUuid = changes.Delete, VersioningEnabled = changes.VersioningEnabled
		};
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements
{
	public partial class MeasurementSearchCriteria
	{
		public static MeasurementSearchCriteria FromSoap(Soap.MeasurementSearchCriteria criteria) => new MeasurementSearchCriteria
		{
			RequestedMeasurementAttributes = SoapMappingExtensions.Selector(criteria.RequestedMeasurementAttributes), Order = SoapMappingExtensions.Ordering(criteria), Path = SoapMappingExtensions.SearchPath(criteria),
			PartUuid = criteria.PartUuids, MeasurementUuid = criteria.MeasurementUuids, SearchCondition = SoapMappingExtensions.Conditions(criteria), LimitResult = criteria.LimitResult
		};
	}

	public partial class MeasurementChanges
	{
		public static MeasurementChanges FromSoap(Soap.MeasurementChanges changes) => new MeasurementChanges(changes.Insert?.Select(m => SoapMappingExtensions.Fill(new EmptyMeasurement(), m)).ToArray());
	}

	public partial class DistinctMeasurementAttributeValueSearchCriteria
	{
		public static DistinctMeasurementAttributeValueSearchCriteria FromSoap(Soap.DistinctMeasurementAttributeValueSearchCriteria criteria) => new DistinctMeasurementAttributeValueSearchCriteria
		{
			RequestedMeasurementAttribute = (short)criteria.Attribute, Order = SoapMappingExtensions.Ordering(criteria), Path = SoapMappingExtensions.SearchPath(criteria), PartUuid = criteria.PartUuids,
			MeasurementUuid = criteria.MeasurementUuids, SearchCondition = SoapMappingExtensions.Conditions(criteria), LimitResult = (short)Math.Max(-1, Math.Min(criteria.LimitResult, short.MaxValue))
		};
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data
{
	public partial class DataSearchCriteria
	{
		public static DataSearchCriteria FromSoap(Soap.DataSearchCriteria criteria) => new DataSearchCriteria
		{
			RequestedMeasurementAttributes = SoapMappingExtensions.Selector(criteria.RequestedMeasurementAttributes), RequestedValueAttributes = SoapMappingExtensions.Selector(criteria.RequestedValueAttributes),
			Order = SoapMappingExtensions.Ordering(criteria), Path = SoapMappingExtensions.SearchPath(criteria), PartUuid = criteria.PartUuids, CharUuid = criteria.CharacteristicUuids,
			MeasurementRestriction = criteria.MeasurementUuids, SearchCondition = SoapMappingExtensions.Conditions(criteria).ToDataSearchCondition(), LimitResult = criteria.LimitResult
		};
	}

	public partial class DataChanges
	{
		public static DataChanges FromSoap(Soap.DataChanges changes) => new DataChanges
		{
			Insert = changes.Insert?.Select(SoapMappingExtensions.FromSoap).ToArray(), Update = changes.Update?.Select(SoapMappingExtensions.FromSoap).ToArray(),
			MeasurementUpdate = changes.MeasurementUpdate?.Select(m => SoapMappingExtensions.Fill(new SimpleMeasurement(), m)).ToArray()
		};
	}

	public partial class DataDeleteCriteria
	{
		public static DataDeleteCriteria FromSoap(Soap.DataDeleteCriteria criteria) => new DataDeleteCriteria { MeasurementUuid = criteria?.MeasurementUuids, PartUuid = criteria?.PartUuids };
	}
}
