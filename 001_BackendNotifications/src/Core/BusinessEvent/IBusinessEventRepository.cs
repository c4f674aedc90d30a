using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

/// <summary>
///     Defines the interface for a business event repository.
/// </summary>
public interface IBusinessEventRepository
{
    /// <summary>
    ///     Creates the specified event.
    /// </summary>
    /// <param name="businessEvent">The business event to create.</param>
    void CreateEvent(IBusinessEvent businessEvent);

    /// <summary>
    ///     Create the specified events.
    /// </summary>
    /// <param name="businessEvents">The business events to create.</param>
    void CreateEvents(IEnumerable<IBusinessEvent> businessEvents);

    /// <summary>
    /// Loads every stored event; GetEvents limits the number returned.
    /// </summary>
    IEnumerable<IBusinessEvent> GetAllEvents();

    /// <summary>
    /// Returns a number of events limited by count, unlike GetAllEvents, which returns the whole
    /// store.
    /// </summary>
    IEnumerable<IBusinessEvent> GetEvents(int count);

    /// <summary>
    ///     Deletes the specified business event.
    /// </summary>
    /// <param name="businessEvent">The business event to delete.</param>
    void DeleteEvent(IBusinessEvent businessEvent);

    /// <summary>
    ///     Deletes all business events.
    /// </summary>
    void DeleteAllEvents();
}
