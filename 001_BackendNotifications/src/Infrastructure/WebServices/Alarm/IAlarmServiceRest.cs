/*
 * Declares the WCF REST contract for alarm rule definitions, their packages and alarm rules,
 * mapping each HTTP verb and URI template to one operation. Every operation returns a raw Message,
 * so the implementing service sets the status and body itself, and route values arrive as unparsed
 * strings. POST and PUT calls receive the request body as a bare Stream, and the contract also
 * inherits IRestEndpointNotFound.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Alarm
{
    [ServiceContract]
    public interface IAlarmServiceRest : IRestEndpointNotFound
    {
        /// <summary>
        /// The root path is the only route declared with WebGet; the others use WebInvoke with an
        /// explicit GET method.
        /// </summary>
        [OperationContract, WebGet( UriTemplate = @"/" )]
        Message GetInterfaceInformation();

        #region IAlarmRuleDefinitionService

        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"definitions", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetAlarmRuleDefinitions();

        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"definitions/{alarmRuleDefinitionUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetAlarmRuleDefinition( string alarmRuleDefinitionUuid );

        /// <summary>
        /// The icon is a subresource of a single definition and is addressed by the same definition
        /// uuid string.
        /// </summary>
        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"definitions/{alarmRuleDefinitionUuid}/icon", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetAlarmRuleDefinitionIcon( string alarmRuleDefinitionUuid );

        /// <summary>
        /// Package routes are keyed by the alarm rule definition uuid rather than by a separate
        /// package id.
        /// </summary>
        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"packages/{alarmRuleDefinitionUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetAlarmRulePackage( string alarmRuleDefinitionUuid );

        [OperationContract, WebInvoke( Method = @"POST", UriTemplate = @"packages", BodyStyle = WebMessageBodyStyle.Bare )]
        Message CreateAlarmRulePackage( Stream data );

        /// <summary>
        /// Unlike the POST above, this variant lets the caller set the uuid in the path, and the
        /// body stream comes first in the parameter list.
        /// </summary>
        [OperationContract, WebInvoke( Method = @"POST", UriTemplate = @"packages/{alarmRuleDefinitionUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message CreateAlarmRulePackageWithUuid( Stream data, string alarmRuleDefinitionUuid );

        [OperationContract, WebInvoke( Method = @"PUT", UriTemplate = @"packages/{alarmRuleDefinitionUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message UpdateAlarmRulePackage( Stream data, string alarmRuleDefinitionUuid );

        [OperationContract, WebInvoke( Method = @"DELETE", UriTemplate = @"packages/{alarmRuleDefinitionUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message DeleteAlarmRulePackage( string alarmRuleDefinitionUuid );

        #endregion

        #region IAlarmRuleService

        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"rules/{alarmRuleUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetAlarmRule( string alarmRuleUuid );

        /// <summary>
        /// The part filter travels in the query string under the same rules path as the unfiltered
        /// listing below.
        /// </summary>
        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"rules?partUuid={partUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetAlarmRulesByPart( string partUuid );

        [OperationContract, WebInvoke( Method = @"GET", UriTemplate = @"rules", BodyStyle = WebMessageBodyStyle.Bare )]
        Message GetAlarmRules();

        [OperationContract, WebInvoke( Method = @"POST", UriTemplate = @"rules", BodyStyle = WebMessageBodyStyle.Bare )]
        Message CreateAlarmRule( Stream data );

        [OperationContract, WebInvoke( Method = @"PUT", UriTemplate = @"rules/{alarmRuleUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message UpdateAlarmRule( Stream data, string alarmRuleUuid );

        [OperationContract, WebInvoke( Method = @"DELETE", UriTemplate = @"rules/{alarmRuleUuid}", BodyStyle = WebMessageBodyStyle.Bare )]
        Message DeleteAlarmRule( string alarmRuleUuid );

        #endregion
    }
}
