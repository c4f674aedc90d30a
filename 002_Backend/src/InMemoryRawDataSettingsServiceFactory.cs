/*
 * Builds raw-data settings services that run on one fixed connection with whatever security
 * context the caller supplies. It does this by routing a RawDataServiceAdapter through a
 * non-owning ServiceConnectionFactory.
 */
using RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter;


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;

/// <summary>
/// Creates a settings service, based on the current security context.
/// </summary>
public class InMemoryRawDataSettingsServiceFactory : ISettingsServiceFactory
{
    private readonly IQdbDataContextConnection _QdbDataContextConnection;

    public InMemoryRawDataSettingsServiceFactory(IQdbDataContextConnection qdbDataContextConnection)
    {
        _QdbDataContextConnection = qdbDataContextConnection;
    }

    public ISettingsService Create(SecurityContext securityContext)
    {
        // Wrapping the given context means every adapter call made by this settings service reuses
        // it instead of creating a new one. The connection is likewise shared and left undisposed.
        var staticSecurityContextFactory = new StaticSecurityContextFactory(securityContext);
        return new RawDataSettingsService(new RawDataServiceAdapter(new ServiceConnectionFactory(_QdbDataContextConnection, staticSecurityContextFactory)));
    }
}
