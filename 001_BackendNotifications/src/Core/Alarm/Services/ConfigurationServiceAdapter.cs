/*
 * Exposes the configuration and the full catalog collection of one data service backend, each
 * fetched on first access and then kept for the adapter's lifetime.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration;
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	/// <summary>
	/// Adapter for IConfigurationService
	/// </summary>
	public class ConfigurationServiceAdapter : IConfigurationService
	{
		private readonly IDataServiceBackend _DataServiceBackend;

		public Configuration Configuration => _Configuration.Value;
		public CatalogCollection Catalogs => _Catalogs.Value;

		/// <summary>
		/// Lazy built from a delegate is thread-safe by default, and a fetch that throws caches its
		/// exception, so later reads rethrow it instead of retrying.
		/// </summary>
		private readonly Lazy<Configuration> _Configuration;
		private readonly Lazy<CatalogCollection> _Catalogs;

		public ConfigurationServiceAdapter(IDataServiceBackend dataServiceBackend)
		{
			_DataServiceBackend = dataServiceBackend ?? throw new ArgumentNullException(nameof(dataServiceBackend));
			_Configuration = new Lazy<Configuration>(FetchConfiguration);
			_Catalogs = new Lazy<CatalogCollection>(FetchCatalogs);
		}

		private Configuration FetchConfiguration()
		{
			return _DataServiceBackend.ConfigurationSearch();
		}

		private CatalogCollection FetchCatalogs()
		{
			// Passes a default-constructed criteria object with no restriction set here.
			return new CatalogCollection(_DataServiceBackend.CatalogueSearch(new CatalogueSearchCriteria()));
		}
	}
}
