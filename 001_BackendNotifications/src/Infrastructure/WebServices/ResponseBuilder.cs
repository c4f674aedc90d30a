/*
 * Implements IResponseBuilder by passing each call unchanged to RestServerHelper, so the REST
 * endpoints depend on an injectable interface instead of the static helper. Callers can replace it
 * in tests. When called on this class, status-only and text responses default to 200 OK.
 */
using System.IO;
using System.Net;
using System.ServiceModel.Channels;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices
{
    public class ResponseBuilder : IResponseBuilder
    {
        #region IResponseBuilder implementation

        public Message BuildEndpointNotFoundMessage()
        {
            return RestServerHelper.BuildEndpointNotFoundMessage();
        }

        public Message BuildStatusOnlyResponseMessage(HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return RestServerHelper.BuildStatusOnlyResponseMessage(statusCode);
        }

        public Message BuildTextResponseMessage<T>(T instance, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return RestServerHelper.BuildTextResponseMessage(instance, statusCode);
        }

        public Message BuildStreamResponseMessage(Stream stream, string contentType)
        {
            return RestServerHelper.BuildStreamResponseMessage(stream, contentType);
        }

        /// <summary>
        /// Errors default to 400 Bad Request unless the caller passes another status.
        /// </summary>
        public Message BuildErrorResponseMessage(Error error, HttpStatusCode statusCode = HttpStatusCode.BadRequest)
        {
            return RestServerHelper.BuildErrorResponseMessage(error, statusCode);
        }
        
        #endregion
    }
}
