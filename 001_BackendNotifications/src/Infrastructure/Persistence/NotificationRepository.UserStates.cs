/*
 * Implements the interface members for creating, changing and deleting notifications and setting
 * user states by forwarding to the repository's own helpers. The read, mark and change state
 * setters share UpdateUserStates. It loads each notification for the given user inside one
 * transaction, applies the mapped state, sets Modified in UTC and writes the row back. Commit is
 * called only after every UUID has been handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
    public partial class NotificationRepository
    {
        void INotificationRepository.CreateNotifications (IReadOnlyCollection<Core.Notification.Notification> notifications, string userName)
        {
            // AsEnumerable only changes the static type, so the call binds to the class's own
            // CreateNotifications and not back to this explicit member.
            CreateNotifications (notifications.AsEnumerable(), userName);
        }

        void INotificationRepository.ChangeNotification (Core.Notification.Notification notification, string userName)
        {
            // A single change is sent through the batch update as a one-element array.
            UpdateNotifications (new[] { notification }, userName);
        }

        void INotificationRepository.UpdateReadState (IReadOnlyCollection<Guid> notificationUuids, string userName, ReadState readState)
        {
            // The lambda runs once for each loaded notification and sets only its read state,
            // leaving mark and change state as stored.
            UpdateUserStates (notificationUuids, userName, model => model.ReadStatus = readState.ToMapping());
        }

        void INotificationRepository.UpdateMarkState (IReadOnlyCollection<Guid> notificationUuids, string userName, MarkState markState)
        {
            UpdateUserStates (notificationUuids, userName, model => model.MarkStatus = markState.ToMapping());
        }

        void INotificationRepository.UpdateChangeState (IReadOnlyCollection<Guid> notificationUuids, string userName, ChangeState changeState)
        {
            UpdateUserStates (notificationUuids, userName, model => model.ChangeStatus = changeState.ToMapping());
        }

        void INotificationRepository.DeleteNotifications (IReadOnlyCollection<Guid> notificationUuids, string userName)
        {
            DeleteNotifications (notificationUuids.AsEnumerable(), userName);
        }

        /// <summary>
        /// Commit is reached only after every update has run without throwing; an empty UUID list
        /// still opens and commits a transaction that changes nothing.
        /// </summary>
        private void UpdateUserStates (IEnumerable<Guid> notificationUuids, string userName, Action<Orm.Model.Notifications.Mapping.Notification> update)
        {
            using (AutoTransaction t = AutoTransaction.BeginTransaction (_Connection))
            {
                foreach (var uuid in notificationUuids)
                {
                    // Loads by UUID and user name, so the state is set on that user's
                    // notification.
                    Orm.Model.Notifications.Mapping.Notification model = GetNotificationByUuid (uuid, userName);

                    update (model);
                    // Stamped on every call, even when the state already had the requested value.
                    model.Modified = DateTime.UtcNow;

                    _NotificationTable.Update (model);
                }

                t.Commit();
            }
        }
    }
}
