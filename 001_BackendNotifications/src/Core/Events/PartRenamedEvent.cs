/*
 * Records a part rename as its old and new path strings. Without a parentPartUuid property,
 * BusinessEventExtensions.GetPartUuid returns null for this event.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events
{
    public class PartRenamedEvent : BusinessEvent.BusinessEvent
    {
        public PartRenamedEvent(Guid uuid, DateTime created, string oldPath, string newPath)
            : base(BusinessEventType.PartRenamed, uuid, created, CreateProperties(oldPath, newPath))
        {
        }

        public string OldPath => GetPropertyValueAsString("oldPath");

        public string NewPath => GetPropertyValueAsString("newPath");

        private static BusinessEventProperty[] CreateProperties(string oldPath, string newPath)
        {
            return new[]
            {
                new BusinessEventProperty("oldPath", oldPath),
                new BusinessEventProperty("newPath", newPath)
            };
        }

        /// <summary>
        /// Each call draws a new random event uuid; the paths are stored as given, including null.
        /// </summary>
        public static PartRenamedEvent Create(DateTime created, string oldPath, string newPath)
        {
            return new PartRenamedEvent(Guid.NewGuid(), created, oldPath, newPath);
        }
    }
}
