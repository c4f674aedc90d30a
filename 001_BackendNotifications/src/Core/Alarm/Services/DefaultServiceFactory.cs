/*
 * Builds per-user services for alarm rules, each over a backend that the injected factories create
 * for the given username. Only the inspection plan service is layered: an adapter over a new data
 * service backend, wrapped by the caching decorator that shares the single InspectionPlanCache
 * passed in, so cache entries outlive each call while every call gets a fresh backend. The
 * notification service is bound to an alarm rule rather than a user and uses a repository over the
 * shared database connection.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.RawDataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	/// <summary>
	/// Creates the services used by alarm rules.
	/// </summary>
	public class DefaultServiceFactory : IServiceFactory
	{
		private readonly IDataServiceFactory _DataServiceFactory;
		private readonly IRawDataServiceFactory _RawDataServiceFactory;
		private readonly IQdbDataContextConnection _QdbDataContextConnection;
		/// <summary>
		/// Shared by every inspection plan service this factory creates; entries are kept apart by
		/// the username inside the cache keys.
		/// </summary>
		private readonly InspectionPlanCache _InspectionPlanCache;

		public DefaultServiceFactory(IDataServiceFactory dataServiceFactory, IRawDataServiceFactory rawDataServiceFactory, IQdbDataContextConnection qdbDataContextConnection,
			InspectionPlanCache inspectionPlanCache)
		{
			_DataServiceFactory = dataServiceFactory ?? throw new ArgumentNullException(nameof(dataServiceFactory));
			_RawDataServiceFactory = rawDataServiceFactory ?? throw new ArgumentNullException(nameof(rawDataServiceFactory));
			_QdbDataContextConnection = qdbDataContextConnection ?? throw new ArgumentNullException(nameof(qdbDataContextConnection));
			_InspectionPlanCache = inspectionPlanCache ?? throw new ArgumentNullException(nameof(inspectionPlanCache));
		}

		public IConfigurationService CreateConfigurationService(string username)
		{
			return new ConfigurationServiceAdapter(_DataServiceFactory.Create(username));
		}

		public ISettingsService CreateSettingsService(string username)
		{
			return new RawDataSettingsService(_RawDataServiceFactory.Create(username));
		}

		public IInspectionPlanService CreateInspectionPlanService(string username)
		{
			// The username goes both to the backend and to the decorator, whose cache keys compare
			// it, so one user's cached results are not returned to another.
			return new CachingInspectionPlanServiceDecorator(new InspectionPlanServiceAdapter(_DataServiceFactory.Create(username)), _InspectionPlanCache, username);
		}

		public IMeasurementService CreateMeasurementService(string username)
		{
			return new MeasurementServiceAdapter(_DataServiceFactory.Create(username));
		}

		public INotificationService CreateNotificationService(IAlarmRule alarmRule)
		{
			return new NotificationServiceAdapter(new NotificationRepository(_QdbDataContextConnection), alarmRule);
		}
	}
}
