/*
 * Carries the server's current time and the earliest known deleted-notification date for client
 * synchronization.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Notification
{
    public class SynchronizationInformation
    {
        #region properties

        public DateTime CurrentServerTime { get; set; }

        public DateTime EarliestKnownDeletedNotificationDate { get; set; }

        #endregion
    }
}
