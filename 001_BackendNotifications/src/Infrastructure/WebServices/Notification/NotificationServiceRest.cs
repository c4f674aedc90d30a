/*
 * Serves the notification REST interface over WCF. Each public operation runs its body inside
 * ExceptionLogger.Execute with the shared Timing handler. It parses the string arguments, calls
 * INotificationService and turns the result into a Message through the injected IResponseBuilder.
 * Notifications are mapped with the CreateGetViewModel extension from NotificationViewModelHelper.
 * Expected failures become 404 or error responses: unknown notifications, invalid filter
 * expressions, bad uuid lists, and timestamps that lack a time zone or fall outside the allowed
 * range. Other parse failures, such as a malformed Guid, are not caught here.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Channels;
using System.Xml;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf;
using Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf.Behaviors;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Notifications;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Interpreters.NotificationFilterLanguage;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Interpreters.NotificationFilterLanguage.Evaluators;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Interpreters.NotificationFilterLanguage.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Notification
{
    [RestServiceErrorHandlerBehavior]
    [LoggingOperationBehavior("NS", LoggingOperationOptions.ResetOperationName)]
    public class NotificationServiceRest : RestEndpointNotFound, INotificationServiceRest
    {
        #region constructor/destructor

        /// <summary>
        /// All three dependencies are required and are checked in this order, so a null timing
        /// handler is reported before the others.
        /// </summary>
        public NotificationServiceRest(INotificationService notificationService, IResponseBuilder responseBuilder,
            Timing timingHandler)
        {
            _Timing = timingHandler ?? throw new ArgumentNullException(nameof(timingHandler));
            _NotificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _ResponseBuilder = responseBuilder ?? throw new ArgumentNullException(nameof(responseBuilder));
        }

        #endregion

        #region public methods

        public Message GetInterfaceInformation()
        {
            return ExceptionLogger.Execute(_Timing, () =>
            {
                // Reports the fixed version list from NotificationServiceRestFacts rather than
                // anything from the service.
                var range = new InterfaceVersionRange {SupportedVersions = NotificationServiceRestFacts.SupportedInterfaceVersions};
                return _ResponseBuilder.BuildTextResponseMessage(range);
            });
        }

        public Message GetSynchronizationInformation()
        {
            return ExceptionLogger.Execute(_Timing, () =>
            {
                var info = _NotificationService.SynchronizationInformation();

                return _ResponseBuilder.BuildTextResponseMessage(info);
            });
        }

        public Message GetNotification(string notificationUuid)
        {
            return ExceptionLogger.Execute(_Timing, () =>
            {
                try
                {
                    // A malformed uuid throws from the Guid constructor and is not caught here.
                    // Only a NotFoundException from the lookup becomes a 404.
                    var uuid = new Guid(notificationUuid);
                    var viewModel = _NotificationService.GetNotification(uuid).CreateGetViewModel();

                    return _ResponseBuilder.BuildTextResponseMessage(viewModel);
                }
                catch (NotFoundException)
                {
                    return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                }
            });
        }

        public Message GetNotifications(string filter, string afterUuid, string limit)
        {
            return ExceptionLogger.Execute(_Timing, () =>
            {
                // Null or empty paging arguments mean no bound. Non-empty ones must parse, or the
                // FormatException or OverflowException propagates; a negative limit, for instance,
                // fails uint.Parse.
                var afterUuidGuid = string.IsNullOrEmpty(afterUuid) ? (Guid?)null : Guid.Parse(afterUuid);
                var limitUInt = string.IsNullOrEmpty(limit) ? (uint?)null : uint.Parse(limit);
                var pageKey = new NotificationsPageKey(afterUuidGuid, limitUInt);

                NotificationService.NotificationFilter.NotificationCondition filterCondition = null;
                // Only null skips filtering, and an empty string still goes to the converter. The
                // converter clamps dates to the SqlServerDateTimeTools limits and requires an
                // explicit time zone in date literals. Only NFLException is turned into an error
                // response carrying the parser message.
                if (filter != null)
                {
                    try
                    {
                        filterCondition = ((IConditionConverter)new DefaultConditionConverter(new ConverterSettings
                        {
                            MinValue = SqlServerDateTimeTools.MinValue,
                            MaxValue = SqlServerDateTimeTools.MaxValue,
                            EnforceTimezoneSpecifier = true,
                        }))
                            .Convert(filter);
                    }
                    catch (NFLException ex)
                    {
                        return _ResponseBuilder.BuildErrorResponseMessage(new Error("Invalid notification filter expression." + Environment.NewLine + ex.Message));
                    }
                }

                // Select is deferred, so each notification is mapped only when the response
                // builder enumerates the sequence.
                var notifications = _NotificationService.GetNotifications(filterCondition, pageKey)
                    .Select(n => n.CreateGetViewModel());

                return _ResponseBuilder.BuildTextResponseMessage(notifications);
            });
        }

        public Message UpdateNotification(Stream data, string notificationUuid)
        {
            return ExceptionLogger.Execute(_Timing, () =>
            {
                // The uuid and body are parsed outside the try, so only a NotFoundException from
                // the status update maps to 404. Each flag sets one of two states, so every call
                // overwrites all three states.
                var uuid = new Guid(notificationUuid);
                var model = RestClientHelper.DeserializeObject<NotificationService.NotificationPutViewModel>(data);
                try
                {
                    _NotificationService.SetNotificationUserStatus(uuid, model.IsRead ? NotificationService.ReadState.Read : NotificationService.ReadState.Unread, model.IsMarked ? NotificationService.MarkState.Marked : NotificationService.MarkState.Unmarked, model.IsChanged ? NotificationService.ChangeState.Changed : NotificationService.ChangeState.NotChanged);
                }
                catch (NotFoundException)
                {
                    return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                }

                return _ResponseBuilder.BuildStatusOnlyResponseMessage();
            });
        }

        public Message DeleteNotifications(string notificationUuids)
        {
            return ExceptionLogger.Execute(_Timing, () =>
            {
                // A null or empty list is rejected up front with an error naming the 'uuid'
                // parameter.
                if (string.IsNullOrEmpty(notificationUuids))
                {
                    return _ResponseBuilder.BuildErrorResponseMessage(new Error("The parameter 'uuid' must be specified."));
                }

                try
                {
                    // Both the conversion and the delete sit in this try, so an ArgumentException
                    // from either is reported as an invalid uuid list.
                    var guids = RestClientHelper.ConvertStringToGuidList(notificationUuids);

                    _NotificationService.DeleteNotifications(guids);
                    return _ResponseBuilder.BuildStatusOnlyResponseMessage();
                }
                catch (ArgumentException)
                {
                    return _ResponseBuilder.BuildErrorResponseMessage(new Error("The list of uuids is not valid."));
                }
            });
        }

        public Message DeleteNotification(string notificationUuid)
        {
            return ExceptionLogger.Execute(_Timing, () =>
            {
                var uuid = new Guid(notificationUuid);
                // A missing notification is detected by the returned count, not by an exception.
                // Zero deletions gives 404, and one or more gives 200.
                var statusCode = _NotificationService.DeleteNotifications(new[] { uuid }) > 0 ? HttpStatusCode.OK : HttpStatusCode.NotFound;
                return _ResponseBuilder.BuildStatusOnlyResponseMessage(statusCode);
            });
        }

        public Message GetDeletedNotifications(string since)
        {
            return ExceptionLogger.Execute(_Timing, () =>
            {
                try
                {
                    DateTime? sinceDate = null;
                    if (!string.IsNullOrEmpty(since))
                    {
                        // RoundtripKind keeps the marker. For example, '2008-06-12T18:45:15+07:00'
                        // becomes a Local time that converts to 11:45:15 UTC, while a value
                        // without Z or an offset has Kind Unspecified and is rejected. Malformed
                        // text throws a FormatException that is not caught here.
                        var sinceTimestamp = XmlConvert.ToDateTime(since, XmlDateTimeSerializationMode.RoundtripKind);
                        if (sinceTimestamp.Kind == DateTimeKind.Unspecified)
                        {
                            return _ResponseBuilder.BuildErrorResponseMessage(
                                new Error($"The value '{since}' is missing a timezone marker. Example values: '2008-06-12T18:45:15.0000000+07:00', '2008-06-12T18:45:15.0000000Z'."));
                        }

                        sinceDate = sinceTimestamp.ToUniversalTime();
                    }

                    // The range is checked on the UTC value. An absent since is passed to the
                    // service as null.
                    if (sinceDate.HasValue && !SqlServerDateTimeTools.CheckValueRange(sinceDate.Value))
                    {
                        return _ResponseBuilder.BuildErrorResponseMessage(
                            new Error(
                                $"The value '{since}' is not within the valid range from '1773-01-01T00:00:00.000Z' to '9999-12-31T23:59:59.997Z'. " +
                                "Example values: '2008-06-12T18:45:15.0000000+07:00', '2008-06-12T18:45:15.0000000Z'."));
                    }

                    var deletedNotifications = _NotificationService.GetDeletedNotifications(sinceDate);
                    return _ResponseBuilder.BuildTextResponseMessage(deletedNotifications);
                }
                catch (NotFoundException)
                {
                    return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                }
            });
        }
        #endregion

        #region private fields

        /// <summary>
        /// Assigned once in the constructor and shared by every operation.
        /// </summary>
        private readonly Timing _Timing;
        private readonly INotificationService _NotificationService;
        private readonly IResponseBuilder _ResponseBuilder;

        #endregion
    }
}
