/*
 * Builds, for a given user name, a data service backend and a raw data client that act under that
 * user's authenticated connection, both over one shared database connection. Both interfaces
 * declare a Create method taking a user name but returning different types, so both are
 * implemented explicitly and can be called only through an interface reference.
 */
using System;
using log4net;
using RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using DataServiceBackend = Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.RawDataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications
{
	/// <summary>
	/// The data and raw data backends that the alarm rules read with the rights of their owner.
	/// </summary>
	internal sealed class OwnerServiceFactory : IDataServiceFactory, IRawDataServiceFactory
	{
		private readonly IQdbDataContextConnection _Connection;
		private readonly ILog _Log;

		public OwnerServiceFactory(IQdbDataContextConnection connection, ILog log)
		{
			// Null arguments fail here rather than at the first Create.
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_Log = log ?? throw new ArgumentNullException(nameof(log));
		}

		IDataServiceBackend IDataServiceFactory.Create(string userName)
		{
			// Only the security context of the user's connection is kept; the backend itself is
			// built on the shared connection.
			var securityContext = ServiceConnectionFactory.CreateAuthenticatedServiceConnectionFactory(_Connection, userName).Create(nameof(DataServiceBackend)).SecurityContext;

			// The timing label carries the user name, so each measurement shows whose data was
			// read.
			return new DataServiceBackend(_Connection, securityContext, null, _Log, Timing.MeasureFunction($"Data of {userName}", _Log), new InMemoryRawDataSettingsServiceFactory(_Connection));
		}

		IInternalRawDataServiceRestClient IRawDataServiceFactory.Create(string userName)
		{
			return new RawDataServiceAdapter(ServiceConnectionFactory.CreateAuthenticatedServiceConnectionFactory(_Connection, userName));
		}
	}
}
