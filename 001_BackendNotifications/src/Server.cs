using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication;
using Zenlelio.WELVIREL.PiWeb.Backend.Host;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Notifications;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications
{
	/// <summary>
	/// The notifications server: one in-memory quality database and the REST services of the module, each request served
	/// by new service objects with the request's security context.
	/// </summary>
	public sealed class Server : IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(Server));

		private readonly List<WebServiceHost> _Hosts = new List<WebServiceHost>();

		public Server(Uri address)
		{
			if (!address.IsLoopback || address.Host != "127.0.0.1")
				throw new ArgumentException("The server binds to 127.0.0.1 only.", nameof(address));

			Address = address;
		}

		public Uri Address { get; }

		public QdbConnection Connection { get; } = new QdbConnection();

		public void Start()
		{
			Host(typeof(NotificationServiceRest), typeof(INotificationServiceRest), "NotificationServiceRest/", request =>
			{
				var connection = Connection.CreateConnection("NotificationService");
				var repository = new NotificationRepository(connection);
				var service = new AuthorizedNotificationService(connection, repository, CreateSecurityContext(connection, request));
				return new NotificationServiceRest(service, new ResponseBuilder(), Timing.MeasureFunction($"{request?.Method} NotificationServiceRest", Log));
			});
		}

		private void Host(Type serviceType, Type contract, string path, RequestServiceFactory factory)
		{
			_Hosts.Add(RestServiceHosting.Open(serviceType, contract, new Uri(Address, path), factory));
			Log.Info($"{serviceType.Name} listens at {new Uri(Address, path)}");
		}

		private static SecurityContext CreateSecurityContext(IQdbDataContextConnection connection, HttpRequestMessageProperty request)
		{
			var databaseSettings = DatabaseSettings.LoadWithCaching(connection);

			return new SecurityContext(new DatabaseAuthenticationSettings(databaseSettings), databaseSettings, CacheHandler.GetSecuritySnapshot(connection),
				new HttpBasicAuthenticator(request), StaticAdminOverride.False);
		}

		public void Dispose()
		{
			foreach (var host in _Hosts)
				host.Close();
			_Hosts.Clear();
		}
	}
}
