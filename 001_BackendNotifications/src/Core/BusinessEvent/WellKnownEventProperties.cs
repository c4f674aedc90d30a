/*
 * Key names for business event properties: parent part, characteristic, part and measurement
 * uuids, a delete count, and the old and new paths.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

public static class WellKnownEventProperties
{
    public const string ParentPartUuid = "parentPartUuid";
    public const string CharacteristicUuids = "characteristicUuids";
    public const string PartUuids = "partUuids";
    public const string MeasurementUuids = "measurementUuids";
    public const string DeleteCount = "deleteCount";
    public const string NewPath = "newPath";
    public const string OldPath = "oldPath";
}
