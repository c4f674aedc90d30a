/*
 * Declares the helper that turns results into WCF Messages: status-only replies, serialized
 * instances, raw streams with a content type, error bodies and endpoint-not-found replies.
 */
using System.IO;
using System.Net;
using System.ServiceModel.Channels;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices
{
    public interface IResponseBuilder
    {
        Message BuildEndpointNotFoundMessage();
        Message BuildStatusOnlyResponseMessage(HttpStatusCode statusCode = HttpStatusCode.OK);
        Message BuildTextResponseMessage<T>(T instance, HttpStatusCode statusCode = HttpStatusCode.OK);
        Message BuildStreamResponseMessage(Stream stream, string contentType);
        /// <summary>
        /// Errors default to 400 Bad Request unless the caller passes another status.
        /// </summary>
        Message BuildErrorResponseMessage(Error error, HttpStatusCode statusCode = HttpStatusCode.BadRequest);
    }
}
