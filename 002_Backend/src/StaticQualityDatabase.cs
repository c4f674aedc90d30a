using System;
using DataService.Rest;
using RawDataService.Rest;
using JobService;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using ConfigurationServiceAdapter = Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter.ConfigurationServiceAdapter;
using DataServiceAdapter = Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter.DataServiceAdapter;
using RawDataServiceAdapter = Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter.RawDataServiceAdapter;
using SecurityServiceAdapter = Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter.SecurityServiceAdapter;

#nullable enable


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;

/// <summary>
/// QualityDatabase implementation based on static services, without HTTP routing.
/// </summary>
public class StaticQualityDatabase : IQualityDatabase
{
    /// <summary>Connection URI</summary>
    public Uri Uri { get; } = new("urn:static");

    /// <summary>Stub.</summary>
    public AuthenticationContainer? AuthenticationContainer { get; set; }

    /// <summary>Service for working with the configuration of hte quality-database.</summary>
    public IConfigurationService ConfigurationService { get; }
    /// <summary>Service for working with the security settings of the quality-database.</summary>
    public ISecurityService SecurityService { get; }
    /// <summary>Service for data of the quality-database.</summary>
    public IInternalDataServiceRestClient DataServiceRest { get; }
    /// <summary>Service for accessing raw data of the quality-database.</summary>
    public IInternalRawDataServiceRestClient RawDataServiceRest { get; }

    /// <summary>Not supported.</summary>
    public IJobServiceRestClient? JobServiceRest => null;

    /// <summary>Not supported.</summary>
    public InformationService.IInformationServiceRestClient? InformationServiceRest => null;

    /// <summary>Not supported.</summary>
    public AlarmService.IAlarmServiceRestClient? AlarmServiceRest => null;

    /// <summary>Not supported.</summary>
    public NotificationService.INotificationServiceRestClient? NotificationServiceRest => null;


    /// <summary>
    /// All services are created eagerly over one service connection factory and the given
    /// connection, so data, raw data, configuration and security calls work on the same data
    /// context. The job, information, alarm and notification services always return null.
    /// </summary>
    public StaticQualityDatabase(IQdbDataContextConnection dataContextConnection)
    {
        var serviceConnectionFactory = new StaticServiceConnectionFactory(new System.Net.NetworkCredential(), dataContextConnection);
        DataServiceRest = new DataServiceAdapter(serviceConnectionFactory);
        RawDataServiceRest = new RawDataServiceAdapter(serviceConnectionFactory);
        ConfigurationService = new ConfigurationServiceAdapter(serviceConnectionFactory);
        SecurityService = new SecurityServiceAdapter(serviceConnectionFactory);
    }


    /// <summary>
    /// The data context connection is not disposed here. The caller that supplied it remains
    /// responsible for it.
    /// </summary>
    public void Dispose()
    {
    }
}
