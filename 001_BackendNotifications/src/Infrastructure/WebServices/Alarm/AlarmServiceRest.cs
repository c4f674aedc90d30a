/*
 * Serves the REST interface for alarm rule definitions, which are uploaded packages or built-in
 * types, and for the alarm rules that use them. Each operation runs its body inside
 * ExceptionLogger.Execute with the shared Timing. It parses uuid strings from the route with new
 * Guid and delegates to IScriptedAlarmRuleDefinitionService or IAlarmRuleService. Results are
 * mapped through the view model helpers and returned as a Message built by IResponseBuilder.
 * Request bodies are read as raw bytes for packages or as JSON for rules, and the request culture
 * comes from IRequestHeaderService. Service exceptions of the NotFound, Exists and Conflict kinds
 * are turned into 404 or 409 responses locally, and anything else leaves the lambda for Execute.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf;
using Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf.Behaviors;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Alarm
{
    /// <summary>
    /// Holds the interface versions advertised by GetInterfaceInformation; at present this is only
    /// 1.0.0.
    /// </summary>
    public static class AlarmServiceRestFacts
    {
        public static readonly Version[] SupportedInterfaceVersions = { new Version(1, 0, 0) };
    }

    [RestServiceErrorHandlerBehavior]
    [LoggingOperationBehavior(LogAction)]
    public class AlarmServiceRest : RestEndpointNotFound, IAlarmServiceRest
    {
        /// <summary>
        /// Passed to the LoggingOperationBehavior attribute on the class, which accepts it because
        /// attribute arguments must be compile-time constants.
        /// </summary>
        private const string LogAction = "AR";

        /// <summary>
        /// Handed to every ExceptionLogger.Execute call below.
        /// </summary>
        private readonly Timing _Timing;
        private readonly IScriptedAlarmRuleDefinitionService _AlarmRuleDefinitionService;
        private readonly IAlarmRuleService _AlarmRuleService;
        private readonly IRequestHeaderService _RequestHeaderService;
        private readonly IResponseBuilder _ResponseBuilder;

        /// <summary>
        /// Throws ArgumentNullException when the definition service, header service, response
        /// builder or timing is null.
        /// </summary>
        public AlarmServiceRest
        (
            IScriptedAlarmRuleDefinitionService alarmRuleDefinitionService,
            IAlarmRuleService alarmRuleService,
            IRequestHeaderService requestHeaderService,
            IResponseBuilder responseBuilder,
            Timing timingHandler
        )
        {
            _AlarmRuleService = alarmRuleService;
            _RequestHeaderService = requestHeaderService ?? throw new ArgumentNullException(nameof(requestHeaderService));
            _ResponseBuilder = responseBuilder ?? throw new ArgumentNullException(nameof(responseBuilder));
            _Timing = timingHandler ?? throw new ArgumentNullException(nameof(timingHandler));
            _AlarmRuleDefinitionService = alarmRuleDefinitionService ?? throw new ArgumentNullException(nameof(alarmRuleDefinitionService));
        }

        /// <summary>
        /// Wraps the request stream with leaveOpen true and CloseInput false, so disposing the
        /// reader leaves the caller's stream open. The reader decodes UTF-8 but honours a byte
        /// order mark if one is present, and uses a 4096-byte buffer.
        /// </summary>
        private static T DeserializeObject<T>(Stream data)
        {
            using (var jsonReader = new JsonTextReader(new StreamReader(data, Encoding.UTF8, true, 4096, true)) { CloseInput = false })
            {
                return CreateJsonSerializer().Deserialize<T>(jsonReader);
            }
        }

        /// <summary>
        /// Builds a fresh serializer per call. VersionConverter reads Version values from strings,
        /// DateParseHandling.None keeps date-like strings as plain strings, and
        /// NullValueHandling.Ignore skips JSON nulls so the target properties keep their defaults.
        /// </summary>
        private static JsonSerializer CreateJsonSerializer()
        {
            return new JsonSerializer
            {
                Converters = { new VersionConverter() },
                Formatting = Formatting.None,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                NullValueHandling = NullValueHandling.Ignore,
                DateParseHandling = DateParseHandling.None
            };
        }

        #region InterfaceInformation

        /// <summary>
        /// Reports the supported interface versions with status 200.
        /// </summary>
        public Message GetInterfaceInformation()
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    var interfaceVersion = new InterfaceVersionRange
                    {
                        SupportedVersions = AlarmServiceRestFacts.SupportedInterfaceVersions
                    };

                    return _ResponseBuilder.BuildTextResponseMessage(interfaceVersion, HttpStatusCode.OK);
                }
            );
        }

        #endregion

        #region AlarmRuleDefinitions

        /// <summary>
        /// The request culture is passed to each definition's view model. Select is deferred, so
        /// CreateGetViewModel runs only when the result is enumerated.
        /// </summary>
        public Message GetAlarmRuleDefinitions()
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    var culture = _RequestHeaderService.GetRequestCulture();

                    var result = _AlarmRuleDefinitionService.GetAlarmRuleDefinitions()
                        .Select(n => AlarmRuleDefinitionViewModelHelper.CreateGetViewModel(n, culture));
                    return _ResponseBuilder.BuildTextResponseMessage(result, HttpStatusCode.OK);
                }
            );
        }

        /// <summary>
        /// Unlike the icon and package endpoints, this catches nothing and makes no null check
        /// itself, so a NotFoundException or a malformed uuid leaves the lambda for
        /// ExceptionLogger.Execute.
        /// </summary>
        public Message GetAlarmRuleDefinition(string alarmRuleDefinitionUuid)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    var culture = _RequestHeaderService.GetRequestCulture();
                    // The Guid constructor throws FormatException on malformed text and
                    // ArgumentNullException on null.
                    var uuid = new Guid(alarmRuleDefinitionUuid);

                    var def = _AlarmRuleDefinitionService.GetAlarmRuleDefinition(uuid);
                    var result = AlarmRuleDefinitionViewModelHelper.CreateGetViewModel(def, culture);
                    return _ResponseBuilder.BuildTextResponseMessage(result, HttpStatusCode.OK);
                }
            );
        }

        public Message GetAlarmRuleDefinitionIcon(string alarmRuleDefinitionUuid)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    // An absent definition gives 404 whether the service returns null or throws
                    // NotFoundException.
                    try
                    {
                        var uuid = new Guid(alarmRuleDefinitionUuid);

                        var def = _AlarmRuleDefinitionService.GetAlarmRuleDefinition(uuid);
                        if (def == null)
                        {
                            return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                        }

                        // The icon bytes are copied into an array and exposed through a read-only
                        // MemoryStream whose buffer is publicly visible.
                        var iconData = def.Icon.ToArray();
                        return _ResponseBuilder.BuildStreamResponseMessage(new MemoryStream(iconData, 0, iconData.Length, false, true), "application/octet-stream");
                    }
                    catch (NotFoundException)
                    {
                        return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                    }
                }
            );
        }

        public Message GetAlarmRulePackage(string alarmRuleDefinitionUuid)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    try
                    {
                        var uuid = new Guid(alarmRuleDefinitionUuid);

                        var def = _AlarmRuleDefinitionService.GetAlarmRuleDefinition(uuid);
                        if (def == null)
                        {
                            return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                        }

                        // Built-in definitions have no package bytes to download, so the request
                        // is answered with 400.
                        if (def.Type == AlarmRuleDefinitionType.BuiltIn)
                        {
                            return _ResponseBuilder.BuildErrorResponseMessage(new Error("This alarm rule type is built in and cannot be downloaded."), HttpStatusCode.BadRequest);
                        }

                        // The MemoryStream is disposed as soon as BuildStreamResponseMessage
                        // returns.
                        using (var data = new MemoryStream(def.Binary))
                        {
                            return _ResponseBuilder.BuildStreamResponseMessage(data, "application/octet-stream");
                        }
                    }
                    catch (NotFoundException)
                    {
                        return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                    }
                }
            );
        }

        /// <summary>
        /// The server generates a new uuid for the package, and the 201 response carries only the
        /// status. The whole request body is copied into memory before the bytes reach the service.
        /// </summary>
        public Message CreateAlarmRulePackage(Stream data)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    try
                    {
                        using (var ms = new MemoryStream())
                        {
                            var uuid = Guid.NewGuid();
                            data.CopyTo(ms);
                            _AlarmRuleDefinitionService.CreateScriptedAlarmRuleDefinition(uuid, ms.ToArray());
                        }
                    }
                    catch (ExistsException)
                    {
                        // ExistsException means a package already uses the uuid and
                        // ConflictException means a built-in type does; both are answered with 409
                        // and a different message.
                        return _ResponseBuilder.BuildErrorResponseMessage(new Error("An alarm rule package is already defined for this uuid."), HttpStatusCode.Conflict);
                    }
                    catch (ConflictException)
                    {
                        return _ResponseBuilder.BuildErrorResponseMessage(new Error("A built in alarm rule type is already defined for this uuid."), HttpStatusCode.Conflict);
                    }

                    return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.Created);
                }
            );
        }

        /// <summary>
        /// Same as CreateAlarmRulePackage except that the client picks the uuid from the route,
        /// which makes the Exists and Conflict cases reachable by a chosen value.
        /// </summary>
        public Message CreateAlarmRulePackageWithUuid(Stream data, string alarmRuleDefinitionUuid)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    try
                    {
                        using (var ms = new MemoryStream())
                        {
                            var uuid = new Guid(alarmRuleDefinitionUuid);
                            data.CopyTo(ms);
                            _AlarmRuleDefinitionService.CreateScriptedAlarmRuleDefinition(uuid, ms.ToArray());
                        }
                    }
                    catch (ExistsException)
                    {
                        return _ResponseBuilder.BuildErrorResponseMessage(new Error("Another alarm rule package is already defined for this uuid."), HttpStatusCode.Conflict);
                    }
                    catch (ConflictException)
                    {
                        return _ResponseBuilder.BuildErrorResponseMessage(new Error("A built in alarm rule type is already defined for this uuid."), HttpStatusCode.Conflict);
                    }

                    return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.Created);
                }
            );
        }

        /// <summary>
        /// Replaces the bytes of an existing package and returns 200. It gives 404 when no
        /// definition has the uuid, and 409 with a message when the definition is not a package.
        /// </summary>
        public Message UpdateAlarmRulePackage(Stream data, string alarmRuleDefinitionUuid)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    try
                    {
                        using (var ms = new MemoryStream())
                        {
                            var uuid = new Guid(alarmRuleDefinitionUuid);
                            data.CopyTo(ms);
                            _AlarmRuleDefinitionService.UpdateScriptedAlarmRuleDefinition(uuid, ms.ToArray());
                        }
                    }
                    catch (NotFoundException)
                    {
                        return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                    }
                    catch (ConflictException)
                    {
                        return _ResponseBuilder.BuildErrorResponseMessage(new Error("This alarm rule type is not defined as a package and cannot be updated."), HttpStatusCode.Conflict);
                    }

                    return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.OK);
                }
            );
        }

        /// <summary>
        /// Mirrors the update: 200 on success, 404 for an unknown uuid, and 409 when the definition
        /// is not a package.
        /// </summary>
        public Message DeleteAlarmRulePackage(string alarmRuleDefinitionUuid)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    try
                    {
                        var uuid = new Guid(alarmRuleDefinitionUuid);
                        _AlarmRuleDefinitionService.DeleteScriptedAlarmRuleDefinition(uuid);
                    }
                    catch (NotFoundException)
                    {
                        return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                    }
                    catch (ConflictException)
                    {
                        return _ResponseBuilder.BuildErrorResponseMessage(new Error("This alarm rule type is not defined as a package and cannot be deleted."), HttpStatusCode.Conflict);
                    }

                    return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.OK);
                }
            );
        }

        #endregion        

        #region AlarmRules

        /// <summary>
        /// NotFoundException from the rule service becomes 404, and a found rule is returned as its
        /// get view model with 200.
        /// </summary>
        public Message GetAlarmRule(string alarmRuleUuid)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    try
                    {
                        var uuid = new Guid(alarmRuleUuid);

                        var result = AlarmRuleViewModelHelper.CreateGetViewModel(_AlarmRuleService.GetAlarmRuleInfo(uuid));
                        return _ResponseBuilder.BuildTextResponseMessage(result, HttpStatusCode.OK);
                    }
                    catch (NotFoundException)
                    {
                        return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                    }
                }
            );
        }

        /// <summary>
        /// The delegated GetAlarmRules call wraps itself in ExceptionLogger.Execute, so leaving
        /// before the Execute below still keeps timing and exception handling.
        /// </summary>
        public Message GetAlarmRulesByPart(string partUuid)
        {
            // WCF routes "rules" here too, without the part uuid
            if (partUuid == null)
            {
                return GetAlarmRules();
            }

            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    try
                    {
                        var uuid = new Guid(partUuid);

                        // BuildTextResponseMessage is called inside the try, so a
                        // NotFoundException raised while the deferred Select is enumerated there
                        // would also become 404.
                        var result = _AlarmRuleService.FindAlarmRuleInfosByPart(uuid).Select(d => AlarmRuleViewModelHelper.CreateGetViewModel(d));
                        return _ResponseBuilder.BuildTextResponseMessage(result, HttpStatusCode.OK);
                    }
                    catch (NotFoundException)
                    {
                        return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                    }
                }
            );
        }

        public Message GetAlarmRules()
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    // Lists every rule's get view model with 200, and no service exception is
                    // mapped here.
                    var result = _AlarmRuleService.GetAlarmRuleInfos().Select(d => AlarmRuleViewModelHelper.CreateGetViewModel(d));
                    return _ResponseBuilder.BuildTextResponseMessage(result, HttpStatusCode.OK);
                }
            );
        }

        /// <summary>
        /// The rule's uuid comes from the JSON body, and the header culture is only the fallback
        /// when the body has no language. The call returns 201 on success and 404 when the service
        /// reports something not found.
        /// </summary>
        public Message CreateAlarmRule(Stream data)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    try
                    {
                        // JSON parsing errors are not caught here and leave the lambda for
                        // ExceptionLogger.Execute.
                        var alarmRulePost = DeserializeObject<AlarmService.AlarmRulePostViewModel>(data);
                        var culture = _RequestHeaderService.GetRequestCulture();
                        _AlarmRuleService.CreateAlarmRule(AlarmRuleViewModelHelper.ToAlarmRuleInfo(alarmRulePost, culture));
                    }
                    catch (NotFoundException)
                    {
                        return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                    }

                    return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.Created);
                }
            );
        }

        /// <summary>
        /// The route uuid supplies the identity because the put body has no uuid field. The uuid is
        /// parsed before the body is read, so a malformed uuid fails without touching the stream.
        /// </summary>
        public Message UpdateAlarmRule(Stream data, string alarmRuleUuid)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    try
                    {
                        var uuid = new Guid(alarmRuleUuid);
                        var alarmRulePut = DeserializeObject<AlarmService.AlarmRulePutViewModel>(data);
                        var model = AlarmRuleViewModelHelper.ToAlarmRuleInfo(alarmRulePut, uuid);
                        _AlarmRuleService.UpdateAlarmRule(model);
                    }
                    catch (NotFoundException)
                    {
                        return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                    }

                    return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.OK);
                }
            );
        }

        /// <summary>
        /// Returns 200 when the rule is deleted and 404 when the service throws NotFoundException.
        /// </summary>
        public Message DeleteAlarmRule(string alarmRuleUuid)
        {
            return ExceptionLogger.Execute
            (
                _Timing, () =>
                {
                    try
                    {
                        var uuid = new Guid(alarmRuleUuid);

                        _AlarmRuleService.DeleteAlarmRule(uuid);
                    }
                    catch (NotFoundException)
                    {
                        return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.NotFound);
                    }
                    return _ResponseBuilder.BuildStatusOnlyResponseMessage(HttpStatusCode.OK);
                }
            );
        }

        #endregion
    }
}
