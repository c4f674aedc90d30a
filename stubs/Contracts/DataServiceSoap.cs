// Stand-in for the SOAP data service's message types (DataService.Soap) and the data backend's SOAP mappings; the SOAP issue fills them in.
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using DomainConfiguration = Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration.Configuration;

namespace DataService.Soap
{
	public class ServiceInformation { }
	public class Configuration { }
	public class ConfigurationUpdateChanges { }
	public class Catalog { }
	public class CatalogueSearchCriteria { }
	public class CatalogueChanges { }
	public class InspectionPlanBase { }
	public class InspectionPlanSearchCriteria { }
	public class InspectionPlanChanges { }
	public class SimpleMeasurement { }
	public class MeasurementSearchCriteria { }
	public enum MeasurementStatistics { None, Simple, Detailed }
	public class MeasurementChanges { }
	public class DistinctMeasurementAttributeValueSearchCriteria { }
	public class DataMeasurement { }
	public class DataSearchCriteria { }
	public class DataChanges { }
	public class DataDeleteCriteria { }
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService
{
	internal static class SoapMapping
	{
		public static NotSupportedException NotSupported() => new NotSupportedException("The SOAP data service is not supported by the in-memory stand-in yet.");
	}

	public partial class ServiceInformation
	{
		public static global::DataService.Soap.ServiceInformation ToSoap(ServiceInformation information) => throw SoapMapping.NotSupported();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Common.Mappings
{
	public static class SoapMappingExtensions
	{
		public static global::DataService.Soap.Configuration ToSoap(this DomainConfiguration configuration) => throw SoapMapping.NotSupported();
		public static global::DataService.Soap.Catalog ToSoap(this Catalog catalog) => throw SoapMapping.NotSupported();
		public static global::DataService.Soap.InspectionPlanBase ToSoap(this InspectionPlanBase item) => throw SoapMapping.NotSupported();
		public static global::DataService.Soap.SimpleMeasurement ToSoap(this SimpleMeasurement measurement) => throw SoapMapping.NotSupported();
		public static global::DataService.Soap.DataMeasurement ToSoap(this DataMeasurement measurement) => throw SoapMapping.NotSupported();
		public static Measurements.MeasurementStatistics FromSoap(this global::DataService.Soap.MeasurementStatistics statistics) => (Measurements.MeasurementStatistics)(int)statistics;
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration
{
	public partial class ConfigurationUpdateChanges
	{
		public static ConfigurationUpdateChanges FromSoap(global::DataService.Soap.ConfigurationUpdateChanges changes) => throw SoapMapping.NotSupported();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs
{
	public partial class CatalogueSearchCriteria
	{
		public static CatalogueSearchCriteria FromSoap(global::DataService.Soap.CatalogueSearchCriteria criteria) => throw SoapMapping.NotSupported();
	}

	public partial class CatalogueChanges
	{
		public static CatalogueChanges FromSoap(global::DataService.Soap.CatalogueChanges changes) => throw SoapMapping.NotSupported();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan
{
	public partial class InspectionPlanSearchCriteria
	{
		public static InspectionPlanSearchCriteria FromSoap(global::DataService.Soap.InspectionPlanSearchCriteria criteria) => throw SoapMapping.NotSupported();
	}

	public partial class InspectionPlanChanges
	{
		public static InspectionPlanChanges FromSoap(global::DataService.Soap.InspectionPlanChanges changes) => throw SoapMapping.NotSupported();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements
{
	public partial class MeasurementSearchCriteria
	{
		public static MeasurementSearchCriteria FromSoap(global::DataService.Soap.MeasurementSearchCriteria criteria) => throw SoapMapping.NotSupported();
	}

	public partial class MeasurementChanges
	{
		public static MeasurementChanges FromSoap(global::DataService.Soap.MeasurementChanges changes) => throw SoapMapping.NotSupported();
	}

	public partial class DistinctMeasurementAttributeValueSearchCriteria
	{
		public static DistinctMeasurementAttributeValueSearchCriteria FromSoap(global::DataService.Soap.DistinctMeasurementAttributeValueSearchCriteria criteria) => throw SoapMapping.NotSupported();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data
{
	public partial class DataSearchCriteria
	{
		public static DataSearchCriteria FromSoap(global::DataService.Soap.DataSearchCriteria criteria) => throw SoapMapping.NotSupported();
	}

	public partial class DataChanges
	{
		public static DataChanges FromSoap(global::DataService.Soap.DataChanges changes) => throw SoapMapping.NotSupported();
	}

	public partial class DataDeleteCriteria
	{
		public static DataDeleteCriteria FromSoap(global::DataService.Soap.DataDeleteCriteria criteria) => throw SoapMapping.NotSupported();
	}
}
