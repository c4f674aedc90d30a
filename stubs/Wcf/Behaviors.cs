// Stand-in for the server's WCF behaviours (HttpApi.Wcf.Behaviors): errors become JSON error responses; operations are logged.
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;

namespace Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf.Behaviors
{
	public enum LoggingOperationOptions
	{
		None,
		ResetOperationName
	}

	/// <summary>Turns an exception that leaves an operation into an error response: 401 for a refused user, 400 for bad arguments, else 500.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class RestServiceErrorHandlerBehaviorAttribute : Attribute, IServiceBehavior, IErrorHandler
	{
		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{ }

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
				dispatcher.ErrorHandlers.Add(this);
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{ }

		public bool HandleError(Exception error) => true;

		public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
		{
			var statusCode = error switch
			{
				UnauthorizedAccessException => HttpStatusCode.Unauthorized,
				ArgumentException or FormatException or OverflowException or Newtonsoft.Json.JsonException => HttpStatusCode.BadRequest,
				_ => HttpStatusCode.InternalServerError
			};
			fault = RestServerHelper.BuildErrorResponseMessage(new Error(error.Message), statusCode);
		}
	}

	/// <summary>Logs each call of the service's operations under the given action name.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class LoggingOperationBehaviorAttribute : Attribute, IServiceBehavior, IParameterInspector
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(LoggingOperationBehaviorAttribute));

		public LoggingOperationBehaviorAttribute(string action, LoggingOperationOptions options = LoggingOperationOptions.None)
		{
			Action = action;
			Options = options;
		}

		public string Action { get; }

		public LoggingOperationOptions Options { get; }

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{ }

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
			foreach (var endpoint in channelDispatcher.Endpoints)
			foreach (var operation in endpoint.DispatchRuntime.Operations)
				operation.ParameterInspectors.Add(this);
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{ }

		public object BeforeCall(string operationName, object[] inputs)
		{
			Log.Debug($"{Action} {operationName}");
			return null;
		}

		public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
		{ }
	}
}
