/*
 * Hosts three REST services on one in-memory database and runs a loop over stored business events.
 * The constructor wires the long-lived parts, such as the alarm rule definition service and the
 * event processing loop. Start opens the hosts and starts the loop, and Dispose undoes both. Each
 * request gets fresh service objects, a freshly created named connection and a security context
 * built from that request. The definition service, inspection plan cache and owner factory are
 * created once and shared.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication;
using Zenlelio.WELVIREL.PiWeb.Backend.Host;
using Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Notifications;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Processing;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Application;
using Zenlelio.WELVIREL.PiWeb.Extensions.RuntimePool.Application;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;
using DataServiceBackend = Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.DataService;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications
{
	/// <summary>
	/// The notifications server: one in-memory quality database, the REST services of the module and the server's data endpoint,
	/// each request served by new service objects with the request's security context, and the loop that processes the business events.
	/// </summary>
	public sealed class Server : IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(Server));

		private readonly List<WebServiceHost> _Hosts = new List<WebServiceHost>();
		private readonly IScriptedAlarmRuleDefinitionService _AlarmRuleDefinitionService;
		private readonly EventProcessingLoop _EventProcessingLoop;

		public Server(Uri address, bool includeDemoAlarmRuleDefinition = false, TimeSpan? processingInterval = null)
		{
			// Requires a loopback URI whose host is literally the IPv4 loopback address.
			// 'localhost' or an IPv6 loopback is rejected with ArgumentException before anything
			// is created.
			if (!address.IsLoopback || address.Host != "127.0.0.1")
				throw new ArgumentException("The server binds to 127.0.0.1 only.", nameof(address));

			Address = address;

			// Connection is an auto-property with an initializer, which runs before this
			// constructor body, so it is already set here.
			var connection = Connection.CreateConnection("AlarmProcessing");
			// One instance serves both event processing and every AlarmServiceRest request, so
			// they share its cache. The built-in definitions, with the demo one only on request,
			// are mixed in beside the stored scripted ones.
			_AlarmRuleDefinitionService = new MixedAlarmRuleDefinitionService(
				new CachingScriptedAlarmRuleDefinitionService(
					new ScriptedAlarmRuleDefinitionService(new AlarmRuleDefinitionRepository(connection), new ZipAlarmRuleDefinitionBinaryReader(), new AlarmRuleDefinitionRuntimeResourcesFactory(), new RuntimePool()),
					new AlarmRuleDefinitionCache()),
				new BuiltInAlarmRuleDefinitionService(includeDemoAlarmRuleDefinition));

			// The same cache object goes to the service factory used in processing and to the
			// controller handed to the loop.
			var inspectionPlanCache = new InspectionPlanCache();
			// Passed twice because this one object implements both the data and the raw data
			// factory interfaces.
			var ownerServices = new OwnerServiceFactory(connection, Log);
			var processing = new SerialEventProcessingService(new AlarmRuleRepository(connection), _AlarmRuleDefinitionService,
				new DefaultServiceFactory(ownerServices, ownerServices, connection, inspectionPlanCache), LogManager.GetLogger(typeof(SerialEventProcessingService)));
			// Without an interval argument, one second is passed to the loop.
			_EventProcessingLoop = new EventProcessingLoop(new BusinessEventRepository(connection), processing, new InspectionPlanCacheController(inspectionPlanCache, connection),
				processingInterval ?? TimeSpan.FromSeconds(1), LogManager.GetLogger(typeof(EventProcessingLoop)));
		}

		public Uri Address { get; }

		public QdbConnection Connection { get; } = new QdbConnection();

		public void Start()
		{
			// Each factory lambda runs per request and builds everything from a new connection.
			// The request may be null, which the ?. in each timing label allows for.
			Host(typeof(NotificationServiceRest), typeof(INotificationServiceRest), "NotificationServiceRest/", request =>
			{
				var connection = Connection.CreateConnection("NotificationService");
				var repository = new NotificationRepository(connection);
				var service = new AuthorizedNotificationService(connection, repository, CreateSecurityContext(connection, request));
				return new NotificationServiceRest(service, new ResponseBuilder(), Timing.MeasureFunction($"{request?.Method} NotificationServiceRest", Log));
			});
			Host(typeof(AlarmServiceRest), typeof(IAlarmServiceRest), "AlarmServiceRest/", request =>
			{
				var connection = Connection.CreateConnection("AlarmService");
				var alarmRuleService = new CurrentUserAlarmRuleService(CreateSecurityContext(connection, request), new AlarmRuleRepository(connection), _AlarmRuleDefinitionService);
				return new AlarmServiceRest(_AlarmRuleDefinitionService, alarmRuleService, new RequestHeaderService(request), new ResponseBuilder(),
					Timing.MeasureFunction($"{request?.Method} AlarmServiceRest", Log));
			});
			Host(typeof(DataServiceEndpoint), typeof(IDataServiceEndpoint), "DataServiceRest/", request =>
			{
				var connection = Connection.CreateConnection("DataService");
				var timing = Timing.MeasureFunction($"{request?.Method} DataServiceRest", Log);
				var dataService = new DataServiceBackend(connection, CreateSecurityContext(connection, request), null, Log, timing, new InMemoryRawDataSettingsServiceFactory(connection));
				// The endpoint reaches the backend through EventGeneratingDataService. That
				// wrapper also gets a transaction factory and a BusinessEventRepository on the
				// same connection, the repository type the processing loop is built with.
				return new DataServiceEndpoint(new EventGeneratingDataService(dataService, new ConnectionTransactionFactory(connection), new BusinessEventRepository(connection)));
			});
			// The loop starts only after all three hosts are open.
			_EventProcessingLoop.Start();
		}

		/// <summary>
		/// Processes the business events stored so far; returns how many there were.
		/// </summary>
		public int ProcessEvents()
		{
			var count = 0;
			// Calls the loop until a round reports zero events and sums the counts: rounds of 5, 2
			// and 0 return 7.
			for (int processed; (processed = _EventProcessingLoop.ProcessEvents()) > 0;)
				count += processed;
			return count;
		}

		private void Host(Type serviceType, Type contract, string path, RequestServiceFactory factory)
		{
			// Uri(Address, path) resolves path relative to Address, so a last path segment of
			// Address that lacks a trailing slash is replaced rather than kept.
			_Hosts.Add(RestServiceHosting.Open(serviceType, contract, new Uri(Address, path), factory));
			Log.Info($"{serviceType.Name} listens at {new Uri(Address, path)}");
		}

		private static SecurityContext CreateSecurityContext(IQdbDataContextConnection connection, HttpRequestMessageProperty request)
		{
			var databaseSettings = DatabaseSettings.LoadWithCaching(connection);

			// Combines the request's HTTP Basic authenticator with the cached database settings
			// and the connection's security snapshot, with the static admin override set to False.
			return new SecurityContext(new DatabaseAuthenticationSettings(databaseSettings), databaseSettings, CacheHandler.GetSecuritySnapshot(connection),
				new HttpBasicAuthenticator(request), StaticAdminOverride.False);
		}

		public void Dispose()
		{
			// The loop is disposed before the hosts close. Clearing the list keeps a second
			// Dispose from closing the same hosts again.
			_EventProcessingLoop.Dispose();
			foreach (var host in _Hosts)
				host.Close();
			_Hosts.Clear();
		}
	}
}
