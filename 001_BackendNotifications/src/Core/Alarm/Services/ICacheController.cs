namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;

/// <summary>
///     Service to revalidate existing caches.
/// </summary>
public interface ICacheController
{
    /// <summary>
    ///     Revalidates existing caches.
    /// </summary>
    void RevalidateCaches();
}
