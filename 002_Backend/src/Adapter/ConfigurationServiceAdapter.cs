/*
 * Exposes configuration and user-setting operations by building a new ConfigurationService inside
 * each Execute call. Every operation therefore runs on its own connection and security context
 * from the shared service connection factory. REST-side configuration and catalogs are converted
 * to backend types before they reach the service.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.ConfigurationService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration.Mappings;

using QdbInterfaces;


#nullable enable


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter;

public class ConfigurationServiceAdapter : ServiceAdapter, IConfigurationService
{
    public ConfigurationServiceAdapter(IServiceConnectionFactory serviceConnectionFactory) : base(serviceConnectionFactory)
    {
    }


    /// <summary>
    /// The DataService built here gets a raw-data settings factory bound to this same connection,
    /// so the settings services it creates work on this call's connection rather than opening
    /// another.
    /// </summary>
    private ConfigurationService CreateConfigurationService(Backend.Orm.IQdbDataContextConnection connection, Backend.Application.Security.SecurityContext security, Backend.Application.Logging.Timing timing)
    {
        var dataService = new Backend.Application.AppServices.DataService.DataService(connection, security, null, Log, timing, new InMemoryRawDataSettingsServiceFactory(connection));
        return new ConfigurationService(connection, security, Log, timing, dataService);
    }


    public void Initialize(Configuration configuration, List<Catalog> catalogs)
    {
        Execute((connection, security, timing) => { CreateConfigurationService(connection, security, timing).Initialize(configuration.FromRest(), catalogs.FromRest()); });
    }


    /// <summary>
    /// Returns whatever ConfigurationService.ReadUserSetting yields, including null.
    /// </summary>
    public string? ReadUserSetting(string name)
    {
        return Execute((connection, security, timing) => CreateConfigurationService(connection, security, timing).ReadUserSetting(name));
    }


    public void WriteUserSetting(string name, string? value)
    {
        Execute((connection, security, timing) => { CreateConfigurationService(connection, security, timing).WriteUserSetting(name, value); });
    }
}
