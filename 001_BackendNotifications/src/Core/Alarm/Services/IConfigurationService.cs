using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;

/// <summary>
///     Service for configuration access.
/// </summary>
public interface IConfigurationService
{
    /// <summary>
    ///     Retrieves the current configuration.
    /// </summary>
    Configuration Configuration { get; }

    /// <summary>
    ///     Retrieves the catalog.
    /// </summary>
    CatalogCollection Catalogs { get; }
}
