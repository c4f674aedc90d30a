using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

/// <summary>
///     Defines a business event.
/// </summary>
public interface IBusinessEvent
{
    /// <summary>
    ///     Gets the uuid.
    /// </summary>
    Guid Uuid { get; }

    /// <summary>
    ///     Gets the type.
    /// </summary>
    BusinessEventType Type { get; }

    /// <summary>
    ///     Gets the creation date.
    /// </summary>
    DateTime Created { get; }

    /// <summary>
    ///     Gets a collection containing additional <see cref="BusinessEventProperty" />.
    /// </summary>
    IReadOnlyCollection<BusinessEventProperty> Properties { get; }
}
