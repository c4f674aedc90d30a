using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;

namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;

/// <summary>
/// Helper to temporarily convert a connection with it's security context into a service connection
/// </summary>
public class ServiceConnection : IDisposable
{
    /// <summary>
    /// When true, Dispose also disposes the connection. When false, the connection belongs to
    /// whoever supplied it and stays open.
    /// </summary>
    private readonly bool _DisposeConnection;


    public ServiceConnection(IQdbDataContextConnection connection, SecurityContext securityContext, bool disposeConnection)
    {
        _DisposeConnection = disposeConnection;
        SecurityContext = securityContext;
        Connection = connection;
    }


    public SecurityContext SecurityContext { get; }
    public IQdbDataContextConnection Connection { get; }


    public void Dispose()
    {
        if (_DisposeConnection)
            Connection.Dispose();
    }
}
