// Stand-in for the server's WCF REST helpers (HttpApi.Wcf): raw JSON responses that Mono's WCF sends as they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;

namespace Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf
{
	public static class RestServerHelper
	{
		public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
		{
			ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }, // camel case names, dictionary keys as they are
			Converters = { new VersionConverter() },
			DateParseHandling = DateParseHandling.None
		};

		private static Message BuildMessage(byte[] body, string contentType, HttpStatusCode statusCode)
		{
			var encoder = new WebMessageEncodingBindingElement().CreateMessageEncoderFactory().Encoder;
			var message = encoder.ReadMessage(new MemoryStream(body), int.MaxValue, "application/octet-stream");
			var property = new HttpResponseMessageProperty { StatusCode = statusCode };
			if (contentType != null)
				property.Headers[HttpResponseHeader.ContentType] = contentType;
			message.Properties[HttpResponseMessageProperty.Name] = property;
			return message;
		}

		public static Message BuildEndpointNotFoundMessage()
		{
			return BuildErrorResponseMessage(new Error("The requested endpoint does not exist."), HttpStatusCode.NotFound);
		}

		public static Message BuildStatusOnlyResponseMessage(HttpStatusCode statusCode = HttpStatusCode.OK)
		{
			return BuildMessage(new byte[0], null, statusCode);
		}

		public static Message BuildTextResponseMessage<T>(T instance, HttpStatusCode statusCode = HttpStatusCode.OK)
		{
			var json = JsonConvert.SerializeObject(instance, SerializerSettings);
			return BuildMessage(Encoding.UTF8.GetBytes(json), "application/json; charset=utf-8", statusCode);
		}

		public static Message BuildStreamResponseMessage(Stream stream, string contentType)
		{
			using (var buffer = new MemoryStream())
			{
				stream.CopyTo(buffer);
				return BuildMessage(buffer.ToArray(), contentType, HttpStatusCode.OK);
			}
		}

		public static Message BuildErrorResponseMessage(Error error, HttpStatusCode statusCode = HttpStatusCode.BadRequest)
		{
			return BuildTextResponseMessage(error, statusCode);
		}
	}

	public static class RestClientHelper
	{
		public static T DeserializeObject<T>(Stream data)
		{
			using (var reader = new StreamReader(data, Encoding.UTF8))
				return JsonConvert.DeserializeObject<T>(reader.ReadToEnd(), RestServerHelper.SerializerSettings);
		}

		/// <summary>Parses a comma separated list of uuids, optionally in braces; throws an <see cref="ArgumentException"/> on a bad entry.</summary>
		public static IEnumerable<Guid> ConvertStringToGuidList(string value)
		{
			return value.Trim('{', '}', '(', ')').Split(',').Select(item =>
			{
				if (!Guid.TryParse(item.Trim(), out var uuid))
					throw new ArgumentException($"'{item}' is not a valid uuid.", nameof(value));
				return uuid;
			}).ToList();
		}
	}

	public static class ExceptionLogger
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ExceptionLogger));

		public static Message Execute(Timing timing, Func<Message> action)
		{
			try
			{
				return action();
			}
			catch (Exception exception)
			{
				timing.SetException(exception);
				Log.Error(exception.Message, exception);
				throw;
			}
		}
	}

	/// <summary>The catch-all operation of a REST contract: answers every request that no other operation takes.</summary>
	[ServiceContract]
	public interface IRestEndpointNotFound
	{
		[OperationContract, WebInvoke(Method = "*", UriTemplate = "*")]
		Message EndpointNotFound();
	}

	public class RestEndpointNotFound : IRestEndpointNotFound
	{
		public Message EndpointNotFound()
		{
			return RestServerHelper.BuildEndpointNotFoundMessage();
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf
{
	/// <summary>Reads the headers of the current request.</summary>
	public interface IRequestHeaderService
	{
		System.Globalization.CultureInfo GetRequestCulture();
	}

	/// <summary>The request's culture is the first culture of its Accept-Language header that exists, else the invariant culture.</summary>
	public class RequestHeaderService : IRequestHeaderService
	{
		private readonly HttpRequestMessageProperty _Request;

		public RequestHeaderService(HttpRequestMessageProperty request)
		{
			_Request = request;
		}

		public System.Globalization.CultureInfo GetRequestCulture()
		{
			var languages = (_Request?.Headers[HttpRequestHeader.AcceptLanguage] ?? "").Split(',')
				.Select(l => l.Split(';')[0].Trim())
				.Where(l => l.Length > 0 && l != "*");
			foreach (var language in languages)
			{
				try
				{
					return System.Globalization.CultureInfo.GetCultureInfo(language);
				}
				catch (System.Globalization.CultureNotFoundException)
				{ }
			}

			return System.Globalization.CultureInfo.InvariantCulture;
		}
	}
}
