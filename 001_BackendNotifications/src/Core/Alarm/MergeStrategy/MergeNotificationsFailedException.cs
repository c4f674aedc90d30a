/*
 * Exception raised when notifications cannot be merged; its message puts a fixed prefix before the
 * given reason.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.MergeStrategy
{
    [Serializable]
    public class MergeNotificationsFailedException : Exception
    {
        public MergeNotificationsFailedException(string mergeFailedReason) : base("Unable to merge notifications: " + mergeFailedReason)
        {
        }
    }
}
