/*
 * Wraps one existing connection into non-owning service connections, with a fresh security context
 * from the supplied factory on every call, so the connection outlives each service call.
 */
#nullable enable

using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;

public class ServiceConnectionFactory : IServiceConnectionFactory
{
    private readonly IQdbDataContextConnection _Connection;
    private readonly ISecurityContextFactory _SecurityContextFactory;


    public ServiceConnectionFactory(IQdbDataContextConnection connection, ISecurityContextFactory securityContextFactory)
    {
        _Connection = connection;
        _SecurityContextFactory = securityContextFactory;
    }


    /// <summary>
    /// The connection name is ignored, and false means disposing the result leaves the shared
    /// connection open.
    /// </summary>
    public ServiceConnection Create(string connectionName)
    {
        return new ServiceConnection(_Connection, _SecurityContextFactory.Create(), false);
    }


    [Obsolete("Use DI instead. Only here because jobs do not support DI yet.")]
    public static IServiceConnectionFactory CreateAuthenticatedServiceConnectionFactory(IQdbDataContextConnection connection, string ownerName)
    {
        // Builds an authenticated factory for the given owner name from cached database settings
        // and a caching snapshot factory over the same connection.
        var databaseSettings = DatabaseSettings.LoadWithCaching(connection);

        var securityContextFactory = new AuthenticatedSecurityContextFactoryWithUsername(new AuthenticatedSecurityContextFactory(new CachingSecuritySnapshotFactory(connection), new DatabaseAuthenticationSettings(databaseSettings), databaseSettings,
                StaticAdminOverride.False), ownerName);

        return new ServiceConnectionFactory(connection, securityContextFactory);
    }
}
