/*
 * Produces service connections that each own a fresh database connection named by the caller. Each
 * gets a security context whose authenticator checks one fixed credential against the database
 * settings and security snapshot.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Application;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;


#nullable enable


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;

/// <summary>
/// Creates a auto-commit service connection, independently from the security context.
/// </summary>
public class NamedInMemoryServiceConnectionFactory : IServiceConnectionFactory
{
    private readonly System.Net.NetworkCredential? _Credentials;
    private readonly QdbConnection _Connection;


    public NamedInMemoryServiceConnectionFactory(System.Net.NetworkCredential? credentials, QdbConnection connection)
    {
        _Credentials = credentials;
        _Connection = connection;
    }


    public ServiceConnection Create(string connectionName)
    {
        var connection = _Connection.CreateConnection(connectionName);
        // If loading settings or building the context fails, the new connection is disposed before
        // rethrowing, since no ServiceConnection exists yet to own it.
        try
        {
            var databaseSettings = DatabaseSettings.LoadWithCaching(connection);
            var snapshot = CacheHandler.GetSecuritySnapshot(connection);

            var databaseAuthenticationSettings = new DatabaseAuthenticationSettings(databaseSettings);
            var inMemoryAuthenticator = new Authentication.InMemoryAuthenticator(databaseAuthenticationSettings, new CachedUserLookupService(snapshot), new StaticCredentials(_Credentials));

            // Passing true hands ownership to the ServiceConnection, so disposing it, as
            // ServiceAdapter.Execute does, closes this connection.
            return new ServiceConnection(connection, new SecurityContext(databaseAuthenticationSettings, databaseSettings, snapshot, inMemoryAuthenticator, StaticAdminOverride.False), true);
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }
}
