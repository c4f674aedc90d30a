/*
 * Stores and reads user notifications in relational tables: a main notification table, four child
 * tables (properties, parts, characteristics, measurements) linked by the notification's integer
 * ID, and a table of deleted-notification records per user. A read first queries the main table.
 * It filters by user name without case, by the caller's condition and, when a page limit is given,
 * by keyset paging whose sort order depends on the shape of the condition. The child rows for all
 * hits are then fetched in one batch select per child table and joined in memory through
 * NotificationBuilder. A paging position is the UUID of the previous page's last notification,
 * which is looked up to get its date and ID. Writes run inside AutoTransaction: a delete leaves
 * deleted records with a shared timestamp, a create removes any deleted record for its UUID, and
 * an update is a delete followed by a create of the same UUIDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification.Comparer;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Mapping;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Tables;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

using Zenlelio.WELVIREL.PiWeb.ORM;
using Zenlelio.WELVIREL.PiWeb.ORM.Conditions;
using Zenlelio.WELVIREL.PiWeb.ORM.Queries;
using Zenlelio.WELVIREL.PiWeb.ORM.Tables;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter;
using NotificationProperty = Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Mapping.NotificationProperty;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
    public partial class NotificationRepository : INotificationRepository
    {
        /// <summary>
        /// Used by every query and transaction in this class; its Model supplies the table objects
        /// and the schema passed to each SelectQuery.
        /// </summary>
        private readonly IQdbDataContextConnection _Connection;

        /// <summary>
        /// Taken once from the connection's model in the constructor. The child tables refer to a
        /// notification by its integer ID, while the deleted-notification table is addressed by
        /// UUID and user name.
        /// </summary>
        private readonly NotificationTable _NotificationTable;
        private readonly DeletedNotificationTable _DeletedNotificationTable;
        private readonly NotificationPropertyTable _NotificationPropertyTable;
        private readonly NotificationPartTable _NotificationPartTable;
        private readonly NotificationCharacteristicTable _NotificationCharacteristicTable;
        private readonly NotificationMeasurementTable _NotificationMeasurementTable;

        public NotificationRepository (IQdbDataContextConnection connection)
        {
            // A null connection fails here at once rather than at the first table access below.
            _Connection = connection ?? throw new ArgumentNullException (nameof (connection));

            _NotificationTable = connection.Model.Tables.Notification;
            _DeletedNotificationTable = connection.Model.Tables.DeletedNotification;
            _NotificationPartTable = connection.Model.Tables.NotificationPart;
            _NotificationCharacteristicTable = connection.Model.Tables.NotificationCharacteristic;
            _NotificationMeasurementTable = connection.Model.Tables.NotificationMeasurement;
            _NotificationPropertyTable = connection.Model.Tables.NotificationProperty;
        }

        /// <summary>
        /// Holds one notification row and, later, its four groups of child rows, so the core object
        /// is built only once everything is loaded. GetNotificationBuilders sets Notification and
        /// GetNotifications sets the rest before Build is called.
        /// </summary>
        private class NotificationBuilder
        {
            public Orm.Model.Notifications.Mapping.Notification Notification { get; set; }
            public IEnumerable<NotificationProperty> NotificationProperties { get; set; }
            public IEnumerable<NotificationPart> NotificationParts { get; set; }
            public IEnumerable<NotificationCharacteristic> NotificationCharacteristics { get; set; }
            public IEnumerable<NotificationMeasurement> NotificationMeasurements { get; set; }

            /// <summary>
            /// Every child property must be set before this call; GetNotifications assigns an empty
            /// sequence, never null, when a notification has no child rows of a kind.
            /// </summary>
            public Core.Notification.Notification Build ()
                   => Notification.ToCore (
                       NotificationProperties,
                       NotificationParts,
                       NotificationCharacteristics,
                       NotificationMeasurements);
        }

        /// <summary>
        /// Runs the main-table query for one user and returns one builder per row with only
        /// Notification set; child rows are not loaded here.
        /// </summary>
        private HashSet<NotificationBuilder> GetNotificationBuilders (
            string userName,
            NotificationsPageKey pageKey,
            Condition condition)
        {
            // Every read is scoped to the user, compared without case, and the caller's condition
            // is only ever ANDed onto this filter.
            Condition userNameFilter = Condition.UserNameStringMatch (_NotificationTable.UserName, userName, ignoreCase: true);

            // The main-table columns read per row; Project later turns each result row into a
            // mapping object.
            var columns = new []
            {
                _NotificationTable.ReadStatus,
                _NotificationTable.MarkStatus,
                _NotificationTable.ChangeStatus,
                _NotificationTable.ID,
                _NotificationTable.Uuid,
                _NotificationTable.AlarmRuleUuid,
                _NotificationTable.Type,
                _NotificationTable.Subject,
                _NotificationTable.Message,
                _NotificationTable.Source,
                _NotificationTable.Priority,
                _NotificationTable.Created,
                _NotificationTable.ModifiedDate,
            };

            // Notifications are grouped as parts of one query. Thus, notification filters must also be part of the query. Row-level filtering would only work in one-row queries.
            SelectQuery notificationsQuery;

            // If the limit is null, we just load all notifications. This is most likely for smaller calls (e.g. from monitoring), where a sorting and multiple queries just generates overhead.
            if (pageKey?.Limit == null)
            {
                // A null page key also takes this branch. AfterUuid is then ignored and no
                // ordering is requested; a null condition leaves the user filter alone.
                var finalCondition = userNameFilter;
                if (condition != null)
                    finalCondition = Condition.And (userNameFilter, condition);

                notificationsQuery = new SelectQuery (_Connection.Model,
                                                      _NotificationTable,
                                                      columns,
                                                      condition: finalCondition,
                                                      orders: null);
            }
            else
            {
                // A non-null Limit implies a non-null page key, so the limited query reads pageKey
                // without null checks.
                notificationsQuery = CreateLimitedNotificationQuery (userName: userName,
                                                                     pageKey: pageKey,
                                                                     condition: condition,
                                                                     notificationColumns: columns);
            }

            // NotificationBuilder does not override equality, so each row read gets its own entry
            // in the set.
            var notificationBuilders = new HashSet<NotificationBuilder> ();
            using (IDataReader reader = notificationsQuery.Execute (_Connection))
            {
                while (reader.Read ())
                {
                    // Indexing the query with the reader yields the current row's values, which
                    // Project maps onto a notification mapping object.
                    var queryResult = notificationsQuery[reader];

                    Orm.Model.Notifications.Mapping.Notification projection = _NotificationTable.Project (queryResult, notificationsQuery);

                    notificationBuilders.Add (new NotificationBuilder { Notification = projection });
                }
            }

            return notificationBuilders;
        }

        /// <summary>
        ///     Create the notification query, if a limit is actually specified.
        /// </summary>
        private SelectQuery CreateLimitedNotificationQuery (
            string userName,
            NotificationsPageKey pageKey,
            Condition condition,
            TableColumn[] notificationColumns)
        {
            // ID descending is the last sort key in every branch, so rows with equal dates keep a
            // fixed order and the ID can mark the page boundary.
            var orderByID = new QueryOrder (QueryOrderDirection.Descending, _NotificationTable.ID);

            QueryOrder[] queryOrders;
            Condition userNameFilterAndPageCondition = Condition.UserNameStringMatch (_NotificationTable.UserName, userName, ignoreCase: true);
            // The sort follows the condition. No filter, the always-true filter or a compare on
            // Created sorts by creation date, newest first, and a compare on ModifiedDate sorts by
            // last change. Any other condition sorts by ID alone, such as the UUID
            // ContainsCondition from GetNotificationsByUuid.
            if (condition == null ||
                condition.Equals (Condition.True) ||
                IsCompareConditionForColumn (condition, _NotificationTable.Created))
            {
                var orderByCreatedDate = new QueryOrder (QueryOrderDirection.Descending, _NotificationTable.Created);
                queryOrders = new[]
                {
                    orderByCreatedDate,
                    orderByID
                };

                // AfterUuid names the last notification of the previous page; when it is null
                // there is no page condition, which yields the first page.
                Condition pageCondition = CreatePageConditionForCreatedDateFilter (pageKey.AfterUuid);
                if (pageCondition != null)
                {
                    userNameFilterAndPageCondition = Condition.And (
                        userNameFilterAndPageCondition,
                        pageCondition);
                }
            }
            else if (IsCompareConditionForColumn (condition, _NotificationTable.ModifiedDate))
            {
                var orderByModifiedDate = new QueryOrder (QueryOrderDirection.Descending, _NotificationTable.ModifiedDate);
                queryOrders = new[]
                {
                    orderByModifiedDate,
                    orderByID
                };

                Condition pageCondition = CreatePageConditionForModifiedDateFilter (pageKey.AfterUuid);
                if (pageCondition != null)
                {
                    userNameFilterAndPageCondition = Condition.And (
                        userNameFilterAndPageCondition,
                        pageCondition);
                }
            }
            else
            {
                queryOrders = new[] { orderByID };

                Condition pageCondition = CreateDefaultPageCondition (pageKey.AfterUuid);
                if (pageCondition != null)
                {
                    userNameFilterAndPageCondition = Condition.And (
                        userNameFilterAndPageCondition,
                        pageCondition);
                }
            }

            // The caller's condition is ANDed after the page condition, so the final filter is
            // user AND page AND condition.
            if (condition != null)
            {
                userNameFilterAndPageCondition = Condition.And (
                    userNameFilterAndPageCondition,
                    condition);
            }

            int limit;
            // Limit is unsigned, so larger values are clamped: a limit of 3,000,000,000 becomes
            // 2,147,483,647, while a limit of 20 stays 20.
            if (pageKey.Limit == null)
            {
                limit = int.MaxValue;
            }
            else
            {
                // convert uint limit to int
                limit = (int)(pageKey.Limit.Value > int.MaxValue ? int.MaxValue : pageKey.Limit.Value);
            }

            // Returns at most limit rows in the chosen order; the page condition has already
            // excluded everything up to and including the previous page's last row.
            return new SelectQuery (_Connection.Model,
                                    _NotificationTable,
                                    notificationColumns,
                                    condition: userNameFilterAndPageCondition,
                                    orders: queryOrders,
                                    limit: limit);
        }

        /// <summary>
        ///     Check if the given condition contains a condition for the given column.
        /// </summary>
        private static bool IsCompareConditionForColumn (Condition condition, TableColumn column)
        {
            // Only the condition object itself is tested against these four types; conditions it
            // may combine are not searched.
            if (condition is IsEqualCondition isEqualCondition && isEqualCondition.Column.Column.Equals (column))
                return true;

            if (condition is IsNotEqualCondition isNotEqualCondition && isNotEqualCondition.Column.Column.Equals (column))
                return true;

            if (condition is CompareCondition compareCondition && compareCondition.Column.Column.Equals (column))
                return true;

            if (condition is ContainsCondition containsCondition && containsCondition.Column.Column.Equals (column))
                return true;

            return false;
        }

        /// <summary>
        ///     Creates a pagination condition for created date sorting. See
        ///     <see cref="NotificationsPageKey" />
        ///     for details.
        /// </summary>
        private Condition CreatePageConditionForCreatedDateFilter (Guid? afterUuid)
        {
            // With no previous page there is no boundary, so the first page is produced.
            if (afterUuid == null)
                return null;

            // The previous page's last notification is looked up by UUID without the user filter;
            // an unknown UUID throws NotFoundException rather than giving an empty page.
            var lastNotification = GetNotificationByUuid (afterUuid.Value);

            DateTime afterCreatedDate = lastNotification.Created;

            TableColumn createdDate = _NotificationTable.Created;

            // Keyset boundary for a descending sort on (Created, ID). After a last row with
            // Created T and ID 42, the next page holds rows created before T, or created at T with
            // an ID below 42. A row at T with ID 40 follows, while ID 43 was already shown.
            Condition anyEntryBeforeThisDate = Condition.Compare (createdDate, afterCreatedDate, CompareMode.Smaller, true);

            // entries with same created date which appear in sorting after the
            // last element
            Condition sameDateAndAfterIdThanLast
                = Condition.And (
                    Condition.IsEqual (createdDate, afterCreatedDate, ignoreCase: true),
                    Condition.Compare (_NotificationTable.ID, lastNotification.ID, CompareMode.Smaller, true));

            // Both parts are needed: the date test alone would skip the rest of a tie, and the tie
            // test alone would stop at the first earlier date.
            return Condition.Or (
                anyEntryBeforeThisDate,
                sameDateAndAfterIdThanLast);
        }

        /// <summary>
        ///     Creates a pagination condition for modified date sorting. See
        ///     <see cref="NotificationsPageKey" />
        ///     for details.
        /// </summary>
        private Condition CreatePageConditionForModifiedDateFilter (Guid? afterUuid)
        {
            if (afterUuid == null)
                return null;

            // Modified on the looked-up mapping supplies the value compared against the
            // ModifiedDate column below.
            var lastNotification = GetNotificationByUuid (afterUuid.Value);

            DateTime afterModifiedDate = lastNotification.Modified;

            TableColumn modifiedDate = _NotificationTable.ModifiedDate;

            // Same keyset rule as for the creation date, applied to (ModifiedDate, ID).
            Condition anyEntryBeforeThisDate = Condition.Compare (modifiedDate, afterModifiedDate, CompareMode.Smaller, true);

            // entries with same modifed date which appear in sorting after the
            // last element
            Condition sameDateAndAfterIdThanLast
                = Condition.And (
                    Condition.IsEqual (modifiedDate, afterModifiedDate, ignoreCase: true),
                    Condition.Compare (_NotificationTable.ID, lastNotification.ID, CompareMode.Smaller, true));

            return Condition.Or (
                anyEntryBeforeThisDate,
                sameDateAndAfterIdThanLast);
        }

        /// <summary>
        ///     Creates a pagination condition for default sorting . See
        ///     <see cref="NotificationsPageKey" />
        ///     for details.
        /// </summary>
        private Condition CreateDefaultPageCondition (Guid? afterUuid)
        {
            if (afterUuid == null)
                return null;

            // With ID-only ordering the boundary is just a smaller ID: after a last ID of 42, the
            // next page starts at 41 or below.
            var lastNotification = GetNotificationByUuid (afterUuid.Value);

            return Condition.Compare (_NotificationTable.ID, lastNotification.ID, CompareMode.Smaller, true);
        }

        /// <summary>
        /// Lookup across all users, used here only to read paging boundaries; a missing row throws
        /// NotFoundException.
        /// </summary>
        private Orm.Model.Notifications.Mapping.Notification GetNotificationByUuid (Guid uuid)
        {
            Orm.Model.Notifications.Mapping.Notification model = _NotificationTable.Select (uuid);

            if (model == null)
            {
                throw new NotFoundException (
                    string.Format ("The notification with id '{0}' doesn't exist.",
                                   uuid));
            }

            return model;
        }

        /// <summary>
        /// User-scoped lookup used by UpdateUserStatus; when Select yields null, it throws
        /// NotFoundException naming both the UUID and the user.
        /// </summary>
        private Orm.Model.Notifications.Mapping.Notification GetNotificationByUuid (
            Guid uuid,
            string userName)
        {
            Orm.Model.Notifications.Mapping.Notification model = _NotificationTable.Select (uuid, userName);

            if (model == null)
            {
                throw new NotFoundException (
                    string.Format ("The notification with id '{0}' doesn't exist for user '{1}'.",
                                   uuid,
                                   userName));
            }

            return model;
        }

        /// <summary>
        /// Loads the main rows, then fetches the child rows for all found IDs with one select per
        /// child table and groups them by NotificationID, so no query is issued per notification.
        /// </summary>
        private IEnumerable<Core.Notification.Notification> GetNotifications (
            string userName,
            NotificationsPageKey pageKey,
            Condition condition)
        {
            var notificationBuilders = GetNotificationBuilders (userName, pageKey, condition);

            // Returning early skips the four child selects with an empty ID list.
            if (notificationBuilders.IsEmpty())
                return Enumerable.Empty<Core.Notification.Notification>();

            var notificationProperties = _NotificationPropertyTable.Select (notificationBuilders.Select (n => n.Notification.ID))
                                                                   .ToLookup (p => p.NotificationID);

            var notificationParts = _NotificationPartTable.Select (notificationBuilders.Select (n => n.Notification.ID))
                                                          .ToLookup (p => p.NotificationID);

            var notificationCharacteristics = _NotificationCharacteristicTable.Select (notificationBuilders.Select (n => n.Notification.ID))
                                                                              .ToLookup (p => p.NotificationID);

            var notificationMeasurements = _NotificationMeasurementTable.Select (notificationBuilders.Select (n => n.Notification.ID))
                                                                        .ToLookup (p => p.NotificationID);

            // A notification without child rows of some kind gets an empty sequence, so Build can
            // enumerate every group.
            foreach (var builder in notificationBuilders)
            {
                var modelId = builder.Notification.ID;
                builder.NotificationProperties = notificationProperties.Contains (modelId) ? notificationProperties[modelId] : Enumerable.Empty<NotificationProperty>();
                builder.NotificationParts = notificationParts.Contains (modelId) ? notificationParts[modelId] : Enumerable.Empty<NotificationPart>();
                builder.NotificationCharacteristics = notificationCharacteristics.Contains (modelId) ? notificationCharacteristics[modelId] : Enumerable.Empty<NotificationCharacteristic>();
                builder.NotificationMeasurements = notificationMeasurements.Contains (modelId) ? notificationMeasurements[modelId] : Enumerable.Empty<NotificationMeasurement>();
            }

            // Build runs lazily as the result is enumerated, again on each new enumeration; all
            // rows are already loaded by then.
            return notificationBuilders.Select (b => b.Build());
        }

        public void CreateNotifications (IEnumerable<Core.Notification.Notification> notifications, string userName)
        {
            // Each mapping is keyed by its core object so child rows can be tied to the parent's
            // database ID. An item equal to an earlier one makes ToDictionary throw
            // ArgumentException before anything is written.
            Dictionary<Core.Notification.Notification, Orm.Model.Notifications.Mapping.Notification> notificationMapping
                = notifications.ToDictionary (n => n, n => n.ToMapping (userName));

            // Empty input returns without opening a transaction.
            if (notificationMapping.IsEmpty())
                return;

            var notificationProperties = new List<NotificationProperty>();
            var notificationParts = new List<NotificationPart>();
            var notificationCharacteristics = new List<NotificationCharacteristic>();
            var notificationMeasurements = new List<NotificationMeasurement>();

            using (AutoTransaction t = AutoTransaction.BeginTransaction (_Connection))
            {
                // The main rows go in first because the child rows below take their NotificationID
                // from mapping.ID, read after this insert.
                _NotificationTable.Insert (notificationMapping.Values);

                foreach (var (notification, mapping) in notificationMapping)
                {
                    int notificationId = mapping.ID;

                    notificationProperties.AddRange (notification.ToMappingNotificationProperties (notificationId));
                    notificationParts.AddRange (notification.ToMappingNotificationPart (notificationId));
                    notificationCharacteristics.AddRange (notification.ToMappingNotificationCharacteristic (notificationId));
                    notificationMeasurements.AddRange (notification.ToMappingNotificationMeasurement (notificationId));
                }

                _NotificationPropertyTable.Insert (notificationProperties);
                _NotificationPartTable.Insert (notificationParts);
                _NotificationCharacteristicTable.Insert (notificationCharacteristics);
                _NotificationMeasurementTable.Insert (notificationMeasurements);

                // Removes deleted records for these UUIDs and this user, so a recreated
                // notification no longer appears in GetDeletedNotifications. UpdateNotifications
                // relies on this to undo the records its delete step wrote.
                _DeletedNotificationTable.Delete (notificationMapping.Keys.Select (n => n.Uuid), userName);

                // Commit is reached only after every insert and delete above has returned.
                t.Commit();
            }
        }

        public IEnumerable<Core.Notification.Notification> GetNotifications (
            NotificationCondition notificationCondition,
            string userName,
            NotificationsPageKey pageKey)
        {
            // A null filter becomes Condition.True, which the limited query treats like no filter
            // and sorts by creation date.
            Condition condition = notificationCondition != null ? new NotificationSqlConditionBuilder (_Connection.Model).BuildSqlCondition (notificationCondition) : Condition.True;

            return GetNotifications (userName, pageKey, condition);
        }

        public IEnumerable<Core.Notification.Notification> GetNotificationsByUuid (
            IEnumerable<Guid> notificationUuids,
            string userName,
            NotificationsPageKey pageKey)
        {
            // This ContainsCondition is on the UUID column, so with a limit the results are
            // ordered and paged by ID only.
            Condition condition = Condition.Contains (_NotificationTable.Uuid, notificationUuids);

            return GetNotifications (userName, pageKey, condition);
        }

        public Core.Notification.Notification GetNotification (Guid notificationUuid, string userName)
        {
            Condition condition = Condition.IsEqual (_NotificationTable.Uuid, notificationUuid);

            // SingleOrDefault throws InvalidOperationException if more than one row matches the
            // UUID for this user.
            Core.Notification.Notification returnValue = GetNotifications (userName, NotificationsPageKey.SinglePageAllNotifications, condition).SingleOrDefault();

            // Reports no match as NotFoundException, including a UUID that belongs to another
            // user, since the query is filtered by user.
            if (returnValue == null)
            {
                throw new NotFoundException (
                    string.Format ("The notification with id '{0}' doesn't exist for user '{1}'.",
                                   notificationUuid,
                                   userName));
            }

            return returnValue;
        }

        public void UpdateUserStatus (
            Guid notificationUuid,
            string userName,
            NotificationUserStatus status)
        {
            using (AutoTransaction t = AutoTransaction.BeginTransaction (_Connection))
            {
                // Throws NotFoundException when the UUID does not exist for this user, before
                // anything is changed.
                Orm.Model.Notifications.Mapping.Notification model = GetNotificationByUuid (
                    notificationUuid,
                    userName);

                var modelReadStatus = status.ReadState.ToMapping();
                var modelMarkStatus = status.MarkState.ToMapping();
                var modelChangeStatus = status.ChangeState.ToMapping();

                // An unchanged status returns before Update and Commit, so Modified keeps its
                // value and modified-date ordering is not disturbed.
                if (model.ReadStatus == modelReadStatus
                    && model.MarkStatus == modelMarkStatus
                    && model.ChangeStatus == modelChangeStatus)
                    return;

                model.ReadStatus = modelReadStatus;
                model.MarkStatus = modelMarkStatus;
                model.ChangeStatus = modelChangeStatus;
                // Any real change stamps Modified in UTC, which moves the row within pages ordered
                // by ModifiedDate.
                model.Modified = DateTime.UtcNow;

                _NotificationTable.Update (model);

                t.Commit();
            }
        }

        public void UpdateNotifications (
            IEnumerable<Core.Notification.Notification> notifications,
            string userName)
        {
            if (notifications == null)
                throw new ArgumentNullException (nameof (notifications));
            if (userName == null)
                throw new ArgumentNullException (nameof (userName));


            // Copies the input once so the UUID list, the comparison and the recreate all see the
            // same items, even when the source is lazy.
            var originals = notifications.ToList();
            using (AutoTransaction t = AutoTransaction.BeginTransaction (_Connection))
            {
                // A null page key loads all of the user's matching notifications without a limit.
                List<Core.Notification.Notification> existingNotifications = GetNotificationsByUuid (
                                                                                    originals.Select (n => n.Uuid),
                                                                                    userName,
                                                                                    null)
                                                                                .ToList();

                // Items are matched with NotificationIdentityEqualityComparer. Any passed
                // notification with no stored counterpart for this user is listed in the
                // exception, thrown before any write.
                List<Core.Notification.Notification> deletedNotifications = originals.Except (existingNotifications, NotificationIdentityEqualityComparer.Default).ToList();

                if (deletedNotifications.Any())
                {
                    throw new ArgumentException (
                        "There are already deleted notifications: " + string.Join (",", deletedNotifications));
                }

                // Replacement is delete plus create. The delete writes deleted records and the
                // create removes them again for the same UUIDs, so the rows are inserted afresh
                // with new child rows while their UUIDs stay.
                DeleteNotifications (originals.Select (n => n.Uuid).ToList(), userName);
                CreateNotifications (originals, userName);

                t.Commit();
            }
        }

        public int DeleteNotifications (
            IEnumerable<Guid> notificationUuids,
            string userName)
        {
            if (notificationUuids == null)
                throw new ArgumentNullException (nameof (notificationUuids));

            // Copies the input once so the emptiness check and the Contains condition use the same
            // values.
            List<Guid> uuids = notificationUuids.ToList();

            if (uuids.Count == 0)
                return 0;

            using (AutoTransaction t = AutoTransaction.BeginTransaction (_Connection))
            {
                // Together the filters make UUIDs of other users and unknown UUIDs be ignored
                // rather than reported.
                Condition uuidFilter = Condition.Contains (_NotificationTable.Uuid, uuids);
                Condition userNameFilter = Condition.UserNameStringMatch (_NotificationTable.UserName, userName, ignoreCase: true);

                Condition condition = Condition.And (uuidFilter, userNameFilter);

                // Rows are read before the delete so their UUIDs are still known for the deleted
                // records. For three UUIDs of which two exist for this user, two records are
                // written and 2 is returned.
                List<Orm.Model.Notifications.Mapping.Notification> selectedNotifications = _NotificationTable.Select (condition).ToList();
                _NotificationTable.Delete (condition);

                // One timestamp for the whole batch, so every record from this call carries the
                // same Deleted value.
                var deletedDate = DateTime.UtcNow;
                IEnumerable<DeletedNotification> notificationsToDelete = selectedNotifications.Select (
                    n => new DeletedNotification
                    {
                        Uuid = n.Uuid,
                        UserName = userName,
                        Deleted = deletedDate
                    });

                _DeletedNotificationTable.Insert (notificationsToDelete);

                t.Commit();

                // The count is of rows found by the select, not of UUIDs requested.
                return selectedNotifications.Count;
            }
        }

        /// <summary>
        /// Without since, every deleted record of the user is read; with it, since is passed to the
        /// table's select. Only UUIDs are returned, projected lazily on enumeration.
        /// </summary>
        public IEnumerable<Guid> GetDeletedNotifications (DateTime? since, string userName)
        {
            return (since != null
                       ? _DeletedNotificationTable.Select (userName, since.Value)
                       : _DeletedNotificationTable.Select (userName))
                .Select (n => n.Uuid);
        }
    }
}
