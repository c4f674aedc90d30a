/*
 * Base for adapters that run each operation in its own scope. Each call opens a timing measurement
 * named after the calling member and a service connection named after the concrete adapter type,
 * authenticates, then runs the operation itself.
 */
using System;
using System.Runtime.CompilerServices;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;


#nullable enable


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;

/// <summary>
/// Implements automatic commit or rollback according to exception and sets username to context.
/// </summary>
public class ServiceAdapter
{
    private readonly IServiceConnectionFactory _ServiceConnectionFactory;
    /// <summary>
    /// GetType() resolves to the derived class, so connections from ConfigurationServiceAdapter are
    /// named 'ConfigurationServiceAdapter'.
    /// </summary>
    protected Func<ServiceConnection> CreateConnection => () => _ServiceConnectionFactory.Create(GetType().Name);


    protected ServiceAdapter(IServiceConnectionFactory serviceConnectionFactory)
    {
        _ServiceConnectionFactory = serviceConnectionFactory;

        Log = LogManager.GetLogger(GetType().Name);
        AuditLog = new AuditLogAdapter(LogManager.GetLogger("Audit"));
    }


    public ILog Log { get; }
    public IAuditLog AuditLog { get; }


    protected T Execute<T>(Func<IQdbDataContextConnection, SecurityContext, Timing, T> function, [CallerMemberName] string name = null!)
    {
        // Using declarations dispose in reverse order, so the connection is released before the
        // timing scope ends.
        using var timing = Timing.MeasureFunction(name, Log);
        using var createdConnection = CreateConnection();

        try
        {
            // Authentication runs before the function on every call. Any exception from it or from
            // the function is recorded on the timing and rethrown unchanged.
            createdConnection.SecurityContext.Authenticate(createdConnection.Connection);
            return function(createdConnection.Connection, createdConnection.SecurityContext, timing);
        }
        catch (Exception exception)
        {
            timing.SetException(exception);
            throw;
        }
    }


    /// <summary>
    /// Same sequence as the generic overload, for operations without a result.
    /// </summary>
    protected void Execute(Action<IQdbDataContextConnection, SecurityContext, Timing> function, [CallerMemberName] string name = null!)
    {
        using var timing = Timing.MeasureFunction(name, Log);
        using var createdConnection = CreateConnection();

        try
        {
            createdConnection.SecurityContext.Authenticate(createdConnection.Connection);
            function(createdConnection.Connection, createdConnection.SecurityContext, timing);
        }
        catch (Exception exception)
        {
            timing.SetException(exception);
            throw;
        }
    }
}
