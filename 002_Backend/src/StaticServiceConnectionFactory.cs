/*
 * Builds non-owning service connections over one existing connection, each with a new security
 * context whose authenticator checks a fixed credential.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Application;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;


#nullable enable


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;

/// <summary>
/// Creates a auto-commit service connection, using static services, independently from the security context.
/// </summary>
public class StaticServiceConnectionFactory : IServiceConnectionFactory
{
    private readonly System.Net.NetworkCredential? _Credentials;
    private readonly IQdbDataContextConnection _Connection;


    public StaticServiceConnectionFactory(System.Net.NetworkCredential? credentials, IQdbDataContextConnection connection)
    {
        _Credentials = credentials;
        _Connection = connection;
    }


    /// <summary>
    /// The connection name is ignored, and settings and the security snapshot are fetched on every
    /// call. No new connection is opened.
    /// </summary>
    public ServiceConnection Create(string connectionName)
    {
        var databaseSettings = DatabaseSettings.LoadWithCaching(_Connection);
        var snapshot = CacheHandler.GetSecuritySnapshot(_Connection);

        var databaseAuthenticationSettings = new DatabaseAuthenticationSettings(databaseSettings);
        var inMemoryAuthenticator = new Authentication.InMemoryAuthenticator(databaseAuthenticationSettings, new CachedUserLookupService(snapshot), new StaticCredentials(_Credentials));

        // False leaves the shared connection open when ServiceAdapter disposes the service
        // connection after each operation.
        return new ServiceConnection(_Connection, new SecurityContext(databaseAuthenticationSettings, databaseSettings, snapshot, inMemoryAuthenticator, StaticAdminOverride.False), false);
    }
}
