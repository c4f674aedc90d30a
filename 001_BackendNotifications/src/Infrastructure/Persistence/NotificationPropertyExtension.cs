/*
 * Builds a core notification property from an ORM property row; NotificationExtensions.ToCore
 * applies it to each row it receives.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
    internal static class NotificationPropertyExtension
    {
        /// <summary>
        /// Only Key and Value are passed to the core constructor.
        /// </summary>
        public static NotificationProperty ToCore(this Orm.Model.Notifications.Mapping.NotificationProperty mappingNotificationProperty)
        {
            return new NotificationProperty(mappingNotificationProperty.Key, mappingNotificationProperty.Value);
        }
    }
}
