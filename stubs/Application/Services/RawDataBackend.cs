// Stand-in for the raw data backend, the thumbnail builder and the settings service that reads its settings as raw data.
using System;
using System.Collections.Generic;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.RawData;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using DomainConfiguration = Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService
{
	/// <summary>The settings the alarm rules read.</summary>
	public interface ISettingsService
	{
		Zenlelio.WELVIREL.PiWeb.Metrology.Configuration.ToleranceLimitsConfiguration GetToleranceLimitsConfiguration();
	}

	public interface ISettingsServiceFactory
	{
		ISettingsService Create(SecurityContext securityContext);
	}

	/// <summary>Settings stored as raw data, read through a raw data client.</summary>
	public class RawDataSettingsService : ISettingsService
	{
		public RawDataSettingsService(global::RawDataService.Rest.IInternalRawDataServiceRestClient rawDataService)
		{
			RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
		}

		public global::RawDataService.Rest.IInternalRawDataServiceRestClient RawDataService { get; }

		public Zenlelio.WELVIREL.PiWeb.Metrology.Configuration.ToleranceLimitsConfiguration GetToleranceLimitsConfiguration() => throw new NotSupportedException();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.RawDataService
{
	public class ServiceInformation
	{
		public string Version { get; set; }
	}

	public class RawDataListParameters
	{
		public RawDataTargetEntity[] Targets { get; set; } = new RawDataTargetEntity[0];
		public static RawDataListParameters FromRest(Api.RawDataService.Rest.RawDataListParameters parameters) => new RawDataListParameters { Targets = global::Zenlelio.WELVIREL.PiWeb.HttpApi.Rest.RawDataMappingExtensions.FromRest(parameters.Targets) };
	}

	public class RawDataSelector
	{
		public RawDataSelector(int key, RawDataTargetEntity target)
		{
			Key = key;
			Target = target;
		}

		public int Key { get; }
		public RawDataTargetEntity Target { get; }
		public static RawDataSelector FromRest(Api.RawDataService.Rest.RawDataSelector selector) => new RawDataSelector(selector.Key, global::Zenlelio.WELVIREL.PiWeb.HttpApi.Rest.RawDataMappingExtensions.FromRest(selector.Target));
	}

	public class RawDataFetchParameters
	{
		public RawDataSelector[] RawDataSelector { get; set; } = new RawDataSelector[0];
	}

	public class RawDataUpdateParameters
	{
		public RawData RawData { get; set; }
	}

	public class RawDataService
	{
		public RawDataService(IQdbDataContextConnection connection, SecurityContext securityContext, Infrastructure.Thumbnails.WindowsShellThumbnailBuilder thumbnailBuilder, ILog log, Timing timing)
		{ }

		private static Exception Refused() => NotYet.Supported("Raw data");
		public ServiceInformation ServiceInformation() => throw Refused();
		public Api.Common.Data.InterfaceVersionRange InterfaceInformation() => throw Refused();
		public IEnumerable<RawDataInformation> RawDataList(RawDataListParameters parameters, string filter) => throw Refused();
		public IEnumerable<RawDataInformation> RawDataList(RawDataEntity entity, string filter) => throw Refused();
		public IEnumerable<RawData> RawDataFetch(RawDataFetchParameters parameters) => throw Refused();
		public byte[] RawDataThumbnail(RawDataSelector selector) => throw Refused();
		public void RawDataUpdate(RawDataUpdateParameters parameters) => throw Refused();
		public void RawDataDelete(RawDataTargetEntity target, int? key) => throw Refused();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Infrastructure.Thumbnails
{
	/// <summary>Makes thumbnails of raw data.</summary>
	public class WindowsShellThumbnailBuilder
	{
		public WindowsShellThumbnailBuilder(IQdbDataContextConnection connection)
		{ }
	}
}
