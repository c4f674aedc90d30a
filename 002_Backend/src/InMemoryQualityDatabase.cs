/*
 * Opens a quality database directly from a local database file and exposes data, raw-data,
 * configuration and security services that call into it without HTTP. Initialize must run first.
 * It picks a connection type by file extension, refreshes stale statistics on a short-lived
 * connection, then hands one shared connection factory to all four adapters. The job, information,
 * alarm and notification clients are always null, and the authentication container always reads as
 * null and ignores writes.
 */
using System;
using DataService.Rest;
using RawDataService.Rest;
using JobService;
using QdbAdminService;
using QdbInterfaces;
using ConfigurationServiceAdapter = Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter.ConfigurationServiceAdapter;
using DataServiceAdapter = Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter.DataServiceAdapter;
using RawDataServiceAdapter = Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter.RawDataServiceAdapter;
using SecurityServiceAdapter = Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter.SecurityServiceAdapter;
using IO = System.IO;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.IO.Interop;


#nullable enable


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;

/// <summary>
/// IQualityDatabase with no HTTP dependency.
/// </summary>
public sealed class InMemoryQualityDatabase : IQualityDatabase
{
    /// <summary>
    /// Age after which the database statistics are re-calculated (10 minutes).
    /// </summary>
    private static readonly TimeSpan DatabaseStatisticsCalculationInterval = TimeSpan.FromMinutes(10);


    /// <summary>URI connecting with a quality-database.</summary>
    public Uri Uri { get; private set; } = null!; // Not null after constructor call


    /// <summary>Stub.</summary>
    public AuthenticationContainer? AuthenticationContainer { get { return null; } set { } }

    /// <summary>Service for working with the configuration of hte quality-database.</summary>
    public IConfigurationService ConfigurationService { get; private set; } = null!; // Not null after constructor call

    /// <summary>Service for working with the security settings of the quality-database.</summary>
    public ISecurityService SecurityService { get; private set; } = null!; // Not null after constructor call

    /// <summary>Service for data of the quality-database.</summary>
    public IInternalDataServiceRestClient DataServiceRest { get; private set; } = null!; // Not null after constructor call

    /// <summary>Service for accessing raw data of the quality-database.</summary>
    public IInternalRawDataServiceRestClient RawDataServiceRest { get; private set; } = null!; // Not null after constructor call

    /// <summary>Not supported.</summary>
    public IJobServiceRestClient? JobServiceRest => null;

    /// <summary>Not supported.</summary>
    public InformationService.IInformationServiceRestClient? InformationServiceRest => null;

    /// <summary>Not supported.</summary>
    public AlarmService.IAlarmServiceRestClient? AlarmServiceRest => null;

    /// <summary>Not supported.</summary>
    public NotificationService.INotificationServiceRestClient? NotificationServiceRest => null;

    /// <summary>DB connection for the quality-database.</summary>
    public QdbConnection Connection { get; private set; } = null!; // Not null after constructor call


    /// <summary>
    /// Initialize database connection.
    /// </summary>
    public void Initialize(Uri uri, System.Net.NetworkCredential? credentials, QdbConnectionMigrationPolicy migrationPolicy)
    {
        // Uri is stored before validation, so it holds the given value even when the checks below
        // throw.
        Uri = uri;

        // Only file URIs pass; for example, an http URI throws ArgumentException here before any
        // connection is attempted.
        if (!uri.IsFile)
            throw new ArgumentException(ResourceHelper.Format<InMemoryQualityDatabase>("UriTypeNotSupported", uri));

        Connection = InitializeFileConnection(migrationPolicy, uri);

        // This connection serves only the statistics check and is disposed at the end of the
        // block; the adapters later open their own.
        using (var dataContextConnection = Connection.CreateConnection("PiWeb"))
        {
            var databaseSettings = DatabaseSettings.Load(dataContextConnection);

            // Example: with a last timestamp of 12:00 UTC and now 12:15 UTC, the cutoff is 12:05,
            // so statistics are recalculated; a timestamp of 12:08 would not trigger this.
            if (databaseSettings.LastDatabaseStatisticsTimestamp < DateTime.UtcNow - DatabaseStatisticsCalculationInterval)
                // this updates the statistics without writing them.
                databaseSettings.Statistics = DatabaseManager.CalculateDatabaseStatistics(dataContextConnection);
        }

        // One factory is shared by all adapters. For each adapter call it opens a separate named
        // connection from Connection and carries the given credentials into authentication.
        var serviceConnectionFactory = new NamedInMemoryServiceConnectionFactory(credentials, Connection);
        DataServiceRest = new DataServiceAdapter(serviceConnectionFactory);
        RawDataServiceRest = new RawDataServiceAdapter(serviceConnectionFactory);
        ConfigurationService = new ConfigurationServiceAdapter(serviceConnectionFactory);
        SecurityService = new SecurityServiceAdapter(serviceConnectionFactory);
    }


    /// <summary>
    /// Chooses the connection kind by the file extension of the URI's local path, compared
    /// case-insensitively, so '.DFS' is treated like '.dfs'.
    /// </summary>
    private static QdbConnection InitializeFileConnection(QdbConnectionMigrationPolicy migrationPolicy, Uri uri)
    {
        var filePath = uri.LocalPath;
        var extension = IO.Path.GetExtension(filePath);

        if (string.Equals(extension, ".dfm", StringComparison.OrdinalIgnoreCase))
        {
            // Both single-file formats are rejected on network paths and must already exist; the
            // .mdf branch performs neither check.
            if (FileSystemHelper.GetPathType(filePath) == PathType.Network)
                throw new ArgumentException(ResourceHelper.Get<InMemoryQualityDatabase>("DatabaseOnNetworkShareNotSupported"));

            if (!IO.File.Exists(filePath))
                throw new IO.FileNotFoundException(ResourceHelper.Format<InMemoryQualityDatabase>("DatabaseFileNotFound", filePath));

            // The raw connection is disposed as soon as QdbConnection.CreateFrom returns.
            using (var connection = DefaultDbConnectionFactory.CreateSqlServerCeConnection(filePath, false))
                return QdbConnection.CreateFrom(connection, migrationPolicy);
        }

        if (string.Equals(extension, ".dfs", StringComparison.OrdinalIgnoreCase))
        {
            if (FileSystemHelper.GetPathType(filePath) == PathType.Network)
                throw new ArgumentException(ResourceHelper.Get<InMemoryQualityDatabase>("DatabaseOnNetworkShareNotSupported"));

            if (!IO.File.Exists(filePath))
                throw new IO.FileNotFoundException(ResourceHelper.Format<InMemoryQualityDatabase>("DatabaseFileNotFound", filePath));

            using (var connection = DefaultDbConnectionFactory.CreateSqLiteConnection(filePath, false))
                return QdbConnection.CreateFrom(connection, migrationPolicy);
        }

        if (string.Equals(extension, ".mdf", StringComparison.OrdinalIgnoreCase))
        {
            using (var connection = DefaultDbConnectionFactory.CreateSqlServerConnectionForDatabaseFile(filePath, uri.Query, "PiWeb"))
                return QdbConnection.CreateFrom(connection, migrationPolicy);
        }

        // Any other extension, including a path without one, ends here in ArgumentException.
        throw new ArgumentException(ResourceHelper.Format<InMemoryQualityDatabase>("NotSupportedDatabaseType", extension));
    }


    /// <summary>
    /// Only the security service is disposed, and only when it implements IDisposable; the as-cast
    /// with ?. makes this a no-op otherwise.
    /// </summary>
    public void Dispose()
    {
        (SecurityService as IDisposable)?.Dispose();
    }
}
