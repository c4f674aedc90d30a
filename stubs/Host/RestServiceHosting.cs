// Stand-in for the host program's WCF plumbing and sign-in: hosts a REST contract under Mono's WebServiceHost with a new
// service object per request; the request's user name comes from its HTTP Basic Authorization header, with no password check.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Host
{
	/// <summary>The user name of a request's HTTP Basic Authorization header; empty without one.</summary>
	public class HttpBasicAuthenticator : IAuthenticator
	{
		public HttpBasicAuthenticator(HttpRequestMessageProperty request)
		{
			var header = request?.Headers[HttpRequestHeader.Authorization];
			if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
					var separator = credentials.IndexOf(':');
					UserName = separator < 0 ? credentials : credentials.Substring(0, separator);
				}
				catch (FormatException)
				{ }
			}
		}

		public string UserName { get; } = "";

		/// <summary>The host checks no password.</summary>
		public bool Authenticate(Orm.IQdbDataContextConnection connection) => true;
	}

	/// <summary>Creates the service object of one request. (Mono's WCF releases no service instance, so nothing is disposed after the request.)</summary>
	public delegate object RequestServiceFactory(HttpRequestMessageProperty request);

	public static class RestServiceHosting
	{
		private static readonly object OpenLock = new object();

		private sealed class RawContentTypeMapper : WebContentTypeMapper
		{
			public override WebContentFormat GetMessageFormatForContentType(string contentType) => WebContentFormat.Raw;
		}

		/// <summary>Mono's URI template matching unescapes the whole query before it splits it at '&amp;' and '=', which cuts values that hold them;
		/// this behaviour binds the query parameters again from the request's URI.</summary>
		private sealed class QueryBindingWebHttpBehavior : WebHttpBehavior
		{
			protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
			{
				return new QueryBindingFormatter(base.GetRequestDispatchFormatter(operation, endpoint), operation);
			}
		}

		private sealed class QueryBindingFormatter : IDispatchMessageFormatter
		{
			private readonly IDispatchMessageFormatter _Inner;
			private readonly Dictionary<string, int> _ParameterIndexByKey = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

			public QueryBindingFormatter(IDispatchMessageFormatter inner, OperationDescription operation)
			{
				_Inner = inner;
				var template = operation.Behaviors.Find<WebGetAttribute>()?.UriTemplate ?? operation.Behaviors.Find<WebInvokeAttribute>()?.UriTemplate ?? "";
				var parts = operation.Messages[0].Body.Parts;
				var query = template.IndexOf('?') < 0 ? "" : template.Substring(template.IndexOf('?') + 1);
				foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
				{
					var variable = pair.Substring(pair.IndexOf('=') + 1).Trim('{', '}');
					var part = parts.FirstOrDefault(p => string.Equals(p.Name, variable, StringComparison.OrdinalIgnoreCase));
					if (part != null)
						_ParameterIndexByKey[pair.Substring(0, pair.IndexOf('='))] = part.Index;
				}
			}

			public void DeserializeRequest(Message message, object[] parameters)
			{
				var query = message.Headers.To?.Query ?? "";
				_Inner.DeserializeRequest(message, parameters);
				foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
				{
					var separator = pair.IndexOf('=');
					var key = Uri.UnescapeDataString(separator < 0 ? pair : pair.Substring(0, separator));
					if (separator >= 0 && _ParameterIndexByKey.TryGetValue(key, out var index))
						parameters[index] = Uri.UnescapeDataString(pair.Substring(separator + 1).Replace('+', ' '));
				}
			}

			public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result) => _Inner.SerializeReply(messageVersion, parameters, result);
		}

		private sealed class PerRequestBehavior : IServiceBehavior, IInstanceProvider
		{
			private readonly RequestServiceFactory _Factory;

			public PerRequestBehavior(RequestServiceFactory factory)
			{
				_Factory = factory;
			}

			public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
			{ }

			public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
			{
				foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
				foreach (var endpoint in channelDispatcher.Endpoints)
					endpoint.DispatchRuntime.InstanceProvider = this;
			}

			public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
			{ }

			public object GetInstance(InstanceContext instanceContext) => GetInstance(instanceContext, null);

			public object GetInstance(InstanceContext instanceContext, Message message)
			{
				object request = null;
				message?.Properties.TryGetValue(HttpRequestMessageProperty.Name, out request);
				return _Factory((HttpRequestMessageProperty)request);
			}

			public void ReleaseInstance(InstanceContext instanceContext, object instance)
			{ }
		}

		/// <summary>Hosts <paramref name="serviceType"/> with the REST contract <paramref name="contract"/> at <paramref name="address"/>, bound to that address's host only.</summary>
		public static WebServiceHost Open(Type serviceType, Type contract, Uri address, RequestServiceFactory factory)
		{
			var host = new WebServiceHost(serviceType, address);
			var binding = new CustomBinding(
				new WebMessageEncodingBindingElement { ContentTypeMapper = new RawContentTypeMapper() },
				new HttpTransportBindingElement { ManualAddressing = true, HostNameComparisonMode = HostNameComparisonMode.Exact, MaxReceivedMessageSize = int.MaxValue });
			host.AddServiceEndpoint(contract, binding, "").Behaviors.Add(new QueryBindingWebHttpBehavior());
			host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
			// Mono leaves out the behaviours that the service type declares as attributes.
			foreach (IServiceBehavior behavior in serviceType.GetCustomAttributes(typeof(IServiceBehavior), true))
			{
				if (!host.Description.Behaviors.Contains(behavior.GetType()))
					host.Description.Behaviors.Add(behavior);
			}

			host.Description.Behaviors.Add(new PerRequestBehavior(factory));
			lock (OpenLock) // Mono's table of HTTP listeners is not safe for hosts that open at the same time
				host.Open();
			return host;
		}
	}
}
