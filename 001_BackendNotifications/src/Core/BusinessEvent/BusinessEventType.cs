/*
 * Kinds of business events: a time event, then created, renamed, updated and deleted for parts and
 * characteristics, and created, updated and deleted for measurements and raw data entries.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

/// <summary>
///     Represents the type of a <see cref="TimeBusinessEvent" />.
/// </summary>
public enum BusinessEventType
{
    Time,
    PartCreated,
    PartRenamed,
    PartUpdated,
    PartDeleted,
    CharacteristicCreated,
    CharacteristicRenamed,
    CharacteristicUpdated,
    CharacteristicDeleted,
    MeasurementCreated,
    MeasurementUpdated,
    MeasurementDeleted,
    RawDataEntryCreated,
    RawDataEntryUpdated,
    RawDataEntryDeleted
}
