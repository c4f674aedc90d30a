using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Processing;

/// <summary>
///     Service for handling <see cref="IBusinessEvent" />s.
/// </summary>
public interface IEventProcessingService
{
    /// <summary>
    ///     Processes the specified <see cref="IBusinessEvent" />.
    /// </summary>
    /// <param name="businessEvent">The event to process</param>
    void Process(IBusinessEvent businessEvent);
}
