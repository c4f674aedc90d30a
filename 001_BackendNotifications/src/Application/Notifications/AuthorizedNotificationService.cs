/*
 * Exposes notifications to the caller taken from the security context. Every repository call
 * carries the name from GetCurrentUser, so reads, status changes and deletions apply to that user
 * only. Administrators are identified by the fixed name "Administrator"; any other caller needs a
 * non-empty user name or gets an UnauthorizedAccessException. SynchronizationInformation does not
 * depend on the user; it reads database settings through the connection.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Notifications
{
    using System;
    using System.Collections.Generic;
    using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
    using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
    using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model;
    using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Transaction;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Notification;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.Common.Util;
    using Notification = Core.Notification.Notification;

    /// <summary>
    /// Authorized version for NotificationService
    /// </summary>
    public class AuthorizedNotificationService : INotificationService
    {
        #region Fields

        private readonly IQdbDataContextConnection _Connection;
        private readonly INotificationRepository _NotificationRepository;
        private readonly ISecurityContext _SecurityContext;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection">To be used connection</param>
        /// <param name="notificationRepository">Repository to be used for querying notification data</param>
        /// <param name="securityContext">SecurityContext to use</param>
        public AuthorizedNotificationService(IQdbDataContextConnection connection, INotificationRepository notificationRepository, ISecurityContext securityContext)
        {
            _Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _NotificationRepository = notificationRepository ?? throw new ArgumentNullException(nameof(notificationRepository));
            _SecurityContext = securityContext ?? throw new ArgumentNullException(nameof(securityContext));
        }

        #endregion

        #region Methods

        /// <see cref="INotificationService.SynchronizationInformation"/>
        public SynchronizationInformation SynchronizationInformation()
        {
            // Settings are loaded on every call. The result pairs the current UTC time with the
            // earliest known deletion date, normalised by SqlServerDateTimeTools.
            var databaseSettings = DatabaseSettings.Load(_Connection);
            return new SynchronizationInformation
            {
                CurrentServerTime = DateTime.UtcNow,
                EarliestKnownDeletedNotificationDate = SqlServerDateTimeTools.NormalizeValue(databaseSettings.EarliestKnownDeletedNotificationDate)
            };
        }

        private string GetCurrentUser()
        {
            // Administrator state takes precedence over any user name, and the repository then
            // receives the literal "Administrator".
            if (_SecurityContext.SecurityState == SecurityState.Administrator)
            {
                return "Administrator";
            }

            var userName = _SecurityContext.UserName;
            // Both a null and an empty user name are rejected with UnauthorizedAccessException.
            if (string.IsNullOrEmpty(userName))
            {
                throw new UnauthorizedAccessException(ResourceHelper.Format<SecurityContext>("InvalidUserNamePassword"));
            }

            return userName;
        }

        /// <see cref="INotificationService.GetNotifications"/>
        public IEnumerable<Notification> GetNotifications(NotificationService.NotificationFilter.NotificationCondition notificationCondition, NotificationsPageKey pageKey)
        {
            // The filter condition and page key are passed through unchanged; paging is left to
            // the repository.
            return _NotificationRepository.GetNotifications(notificationCondition, GetCurrentUser(), pageKey);
        }

        /// <see cref="INotificationService.GetNotification"/>
        public Notification GetNotification(Guid notificationUuid)
        {
            // The lookup is scoped to the current user, so the repository decides what a
            // notification the user cannot see yields.
            return _NotificationRepository.GetNotification(notificationUuid, GetCurrentUser());
        }

        /// <see cref="INotificationService.SetNotificationUserStatus"/>
        public void SetNotificationUserStatus(Guid notificationUuid, NotificationService.ReadState readState, NotificationService.MarkState markState,
            NotificationService.ChangeState changeState)
        {
            // Read, mark and change states are sent together as one status object for this user
            // and notification.
            var notificationUserStatus = new NotificationUserStatus
            {
                ReadState   = readState,
                MarkState   = markState,
                ChangeState = changeState
            };

            _NotificationRepository.UpdateUserStatus(notificationUuid, GetCurrentUser(), notificationUserStatus);
        }

        /// <see cref="INotificationService.DeleteNotifications"/>
        public int DeleteNotifications(IEnumerable<Guid> notificationUuids)
        {
            // A null list is rejected before the user is resolved. The return value is the count
            // the repository reports.
            if (notificationUuids == null)
            {
                throw new ArgumentNullException(nameof(notificationUuids));
            }

            return _NotificationRepository.DeleteNotifications(notificationUuids, GetCurrentUser());
        }

        /// <see cref="INotificationService.GetDeletedNotifications"/>
        public IEnumerable<Guid> GetDeletedNotifications(DateTime? since)
        {
            // A null since value is passed through unchanged, and the repository decides its
            // meaning.
            return _NotificationRepository.GetDeletedNotifications(since, GetCurrentUser());
        }

        #endregion
    }
}
