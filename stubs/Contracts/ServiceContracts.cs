// Stand-in for the service contracts of the PiWeb clients: IQualityDatabase and its service interfaces, the internal REST clients, their feature matrices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using RestApi = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using RawDataApi = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace QdbInterfaces
{
	/// <summary>A quality database with its service clients.</summary>
	public interface IQualityDatabase : IDisposable
	{
		Uri Uri { get; }
		AuthenticationContainer AuthenticationContainer { get; set; }
		IConfigurationService ConfigurationService { get; }
		ISecurityService SecurityService { get; }
		DataService.Rest.IInternalDataServiceRestClient DataServiceRest { get; }
		RawDataService.Rest.IInternalRawDataServiceRestClient RawDataServiceRest { get; }
		JobService.IJobServiceRestClient JobServiceRest { get; }
		InformationService.IInformationServiceRestClient InformationServiceRest { get; }
		AlarmService.IAlarmServiceRestClient AlarmServiceRest { get; }
		NotificationService.INotificationServiceRestClient NotificationServiceRest { get; }
	}

	public interface IConfigurationService
	{
		void Initialize(RestApi.Configuration configuration, List<RestApi.Catalog> catalogs);
		string ReadUserSetting(string name);
		void WriteUserSetting(string name, string value);
	}

	public interface ISecurityService
	{
		QdbSecurityService.ServiceInformation ServiceInformation();
		QdbSecurityService.User[] GetUsers(QdbSecurityService.GetUsers users);
		void UpdateUsers(QdbSecurityService.UpdateUsers update);
		void ChangeUserPassword(QdbSecurityService.ChangeUserPassword change);
		QdbSecurityService.Authority[] GetAuthorities(QdbSecurityService.GetAuthorities authorities);
		void UpdateAuthorities(QdbSecurityService.UpdateAuthorities update);
		void ChangeUserName(QdbSecurityService.ChangeUserName change);
		void ChangeAuthorityName(QdbSecurityService.ChangeAuthorityName change);
		QdbSecurityService.Acl[] GetAcls(QdbSecurityService.GetAcls acls);
		QdbSecurityService.Acl GetAcl(QdbSecurityService.GetAcl acl);
		QdbSecurityService.CatalogueAcl[] GetCatalogueAcls(QdbSecurityService.GetCatalogueAcls acls);
		QdbSecurityService.CatalogueAcl GetCatalogueAcl(QdbSecurityService.GetCatalogueAcl acl);
		QdbSecurityService.ConfigurationAcl GetConfigurationAcl(QdbSecurityService.GetConfigurationAcl acl);
		void UpdateAcls(QdbSecurityService.UpdateAclChanges update);
	}

	/// <summary>The SOAP data service contract.</summary>
	public interface IDataService
	{
		DataService.Soap.ServiceInformation ServiceInformation();
		DataService.Soap.Configuration ConfigurationSearch();
		void ConfigurationUpdate(DataService.Soap.ConfigurationUpdateChanges update);
		IEnumerable<DataService.Soap.Catalog> CatalogueSearch(DataService.Soap.CatalogueSearchCriteria searchCriteria);
		void CatalogueUpdate(DataService.Soap.CatalogueChanges changes);
		IEnumerable<DataService.Soap.InspectionPlanBase> InspectionPlanSearch(DataService.Soap.InspectionPlanSearchCriteria searchCriteria);
		void InspectionPlanUpdate(DataService.Soap.InspectionPlanChanges changes);
		IEnumerable<DataService.Soap.SimpleMeasurement> MeasurementSearch(DataService.Soap.MeasurementSearchCriteria searchCriteria, DataService.Soap.MeasurementStatistics statistics = DataService.Soap.MeasurementStatistics.None);
		void MeasurementUpdate(DataService.Soap.MeasurementChanges changes);
		IEnumerable<string> DistinctMeasurementAttributValueSearch(DataService.Soap.DistinctMeasurementAttributeValueSearchCriteria searchCriteria);
		IEnumerable<DataService.Soap.DataMeasurement> DataSearch(DataService.Soap.DataSearchCriteria searchCriteria);
		void DataUpdate(DataService.Soap.DataChanges changes);
		uint DataDelete(DataService.Soap.DataDeleteCriteria deleteCriteria);
	}

	public interface IAdminService
	{
		QdbAdminService.UsageInformation GetUsageStatistics();
	}
}

namespace JobService
{
	public interface IJobServiceRestClient
	{ }
}

namespace InformationService
{
	public interface IInformationServiceRestClient
	{ }
}

namespace AlarmService
{
	public interface IAlarmServiceRestClient
	{ }
}

namespace NotificationService
{
	public interface INotificationServiceRestClient
	{ }
}

namespace DataService.Rest
{
	/// <summary>An attribute filter operation that needs no value; <see cref="None"/> when the condition compares with a value.</summary>
	public enum SpecialOperation
	{
		None
	}

	/// <summary>The data service client of the server's own programs: the public client plus versioning information.</summary>
	public interface IInternalDataServiceRestClient : RestApi.IDataServiceRestClientBase<InternalDataServiceFeatureMatrix>
	{
		Task<IEnumerable<RestApi.VersioningInformation>> GetVersioningInformation(RestApi.PathInformation partPath = null, CancellationToken cancellationToken = default);
	}

	/// <summary>What a data service supports, judged by its interface versions.</summary>
	public class InternalDataServiceFeatureMatrix
	{
		public InternalDataServiceFeatureMatrix(InterfaceVersionRange interfaceVersionRange)
		{
			InterfaceVersionRange = interfaceVersionRange;
		}

		public InterfaceVersionRange InterfaceVersionRange { get; }
	}

	public class DataServiceFileConnectionFeatureMatrix : InternalDataServiceFeatureMatrix
	{
		public DataServiceFileConnectionFeatureMatrix(InterfaceVersionRange interfaceVersionRange) : base(interfaceVersionRange)
		{ }
	}
}

namespace RawDataService.Rest
{
	public interface IInternalRawDataServiceRestClient
	{
		Task<RawDataApi.ServiceInformation> GetServiceInformation(CancellationToken cancellationToken = default);
		Task<InterfaceVersionRange> GetInterfaceInformation(CancellationToken cancellationToken = default);
		Task<InternalRawDataServiceFeatureMatrix> GetFeatureMatrix(CancellationToken cancellationToken = default);
		Task<RawDataApi.RawDataInformation[]> ListRawData(IEnumerable<RawDataApi.RawDataTargetEntity> entities, CancellationToken cancellationToken = default);
		Task<RawDataApi.RawDataInformation[]> ListRawData(RawDataApi.RawDataEntity entity, string[] uuids, Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions.FilterCondition filter = null, CancellationToken cancellationToken = default);
		Task<RawDataApi.RawDataInformation[]> Fetch(RawDataQuery query, Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions.FilterCondition filter = null, CancellationToken cancellationToken = default);
		Task<RawDataApi.RawDataInformation[]> Fetch(RawDataValueQuery query, Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions.FilterCondition filter = null, CancellationToken cancellationToken = default);
		Task<byte[]> GetRawData(RawDataApi.RawDataTargetEntity target, int rawDataKey, Guid? expectedMd5 = null, CancellationToken cancellationToken = default);
		Task<RawDataApi.RawData[]> GetRawDataBulk(RawDataBulkQuery query, CancellationToken cancellationToken = default);
		Task<RawDataApi.RawData[]> GetRawDataBulk(RawDataApi.RawDataInformation[] rawDataInformations, CancellationToken cancellationToken = default);
		Task<byte[]> GetRawDataThumbnail(RawDataApi.RawDataTargetEntity target, int rawDataKey, CancellationToken cancellationToken = default);
		Task CreateRawData(RawDataApi.RawDataInformation info, byte[] data, CancellationToken cancellationToken = default);
		Task UpdateRawData(RawDataApi.RawDataInformation info, byte[] data, CancellationToken cancellationToken = default);
		Task DeleteRawData(RawDataApi.RawDataTargetEntity target, int? rawDataKey = null, CancellationToken cancellationToken = default);
	}

	public class InternalRawDataServiceFeatureMatrix
	{
		public InternalRawDataServiceFeatureMatrix(InterfaceVersionRange interfaceVersionRange)
		{
			InterfaceVersionRange = interfaceVersionRange;
		}

		public InterfaceVersionRange InterfaceVersionRange { get; }
	}

	public class RawDataQuery
	{
		public RawDataApi.RawDataTargetEntity[] Entities { get; set; } = new RawDataApi.RawDataTargetEntity[0];
	}

	/// <summary>Raw data of measurement values: one target per measurement and characteristic.</summary>
	public class RawDataValueQuery
	{
		public Guid[] MeasurementUuids { get; set; } = new Guid[0];
		public Guid[] CharacteristicUuids { get; set; } = new Guid[0];

		public IEnumerable<RawDataApi.RawDataTargetEntity> GetTargetEntities() =>
			MeasurementUuids.SelectMany(m => CharacteristicUuids.Select(c => new RawDataApi.RawDataTargetEntity(RawDataApi.RawDataEntity.Value, m + "|" + c)));
	}

	public class RawDataBulkQuery
	{
		public RawDataApi.RawDataSelector[] Selectors { get; set; } = new RawDataApi.RawDataSelector[0];
	}
}

namespace Common
{
	/// <summary>Orders REST paths element by element: by name, a part before a characteristic of the same name.</summary>
	public class PathInformationComparer : IComparer<RestApi.PathInformation>
	{
		public static IComparer<RestApi.PathInformation> Default { get; } = new PathInformationComparer();

		public int Compare(RestApi.PathInformation x, RestApi.PathInformation y)
		{
			if (x == null || y == null)
				return x == null ? y == null ? 0 : -1 : 1;
			for (var i = 0; i < Math.Min(x.Count, y.Count); i++)
			{
				var result = string.CompareOrdinal(x[i].Value, y[i].Value);
				if (result == 0)
					result = x[i].Type.CompareTo(y[i].Type);
				if (result != 0)
					return result;
			}

			return x.Count.CompareTo(y.Count);
		}
	}
}
