/*
 * Lists the interface versions reported by GetInterfaceInformation; it holds one entry, 1.3.1.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Notification
{
    public static class NotificationServiceRestFacts
    {
        #region static fields

        public static readonly Version[] SupportedInterfaceVersions = { new Version(1, 3, 1) };

        #endregion
    }
}
