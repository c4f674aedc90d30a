/*
 * Declares the WCF REST contract for notifications: interface and synchronization information,
 * single lookup, paged and filtered listing, update, single and bulk deletion, and deletions since
 * a point in time. Each route value arrives as an unparsed string, and each operation returns a
 * raw Message.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Notification
{
    [ServiceContract]
    public interface INotificationServiceRest : IRestEndpointNotFound
    {
        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"/", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetInterfaceInformation();

        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"synchronizationInformation", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetSynchronizationInformation();

        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"notifications/{notificationUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetNotification( string notificationUuid );

        /// <summary>
        /// Paging works by afterUuid plus limit, and filter, afterUuid and limit all arrive as
        /// strings for the service to parse.
        /// </summary>
        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"notifications?filter={filter}&afterUuid={afterUuid}&limit={limit}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetNotifications( string filter, string afterUuid, string limit );

        [OperationContract, WebInvoke( Method = @"PUT", UriTemplate = @"notifications/{notificationUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message UpdateNotification( Stream data, string notificationUuid );

        /// <summary>
        /// Bulk deletion takes all the uuids in one query value; this route and the single delete
        /// below leave BodyStyle at its default.
        /// </summary>
        [OperationContract, WebInvoke( Method = @"DELETE", UriTemplate = @"notifications?uuids={notificationUuids}" )]
        Message DeleteNotifications( string notificationUuids );

        [OperationContract, WebInvoke( Method = @"DELETE", UriTemplate = @"notifications/{notificationUuid}" )]
        Message DeleteNotification( string notificationUuid );

        /// <summary>
        /// The since value comes from the query as a string, so the implementation decides how to
        /// read its time format.
        /// </summary>
        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"deletedNotifications?since={since}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetDeletedNotifications( string since );
    }
}
