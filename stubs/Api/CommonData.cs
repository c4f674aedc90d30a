// Stand-in for the API's common data types (PiWeb API client library).
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data
{
	public class Error
	{
		public Error()
		{ }

		public Error(string message)
		{
			Message = message;
		}

		public string Message { get; set; }
	}

	public class InterfaceVersionRange
	{
		[JsonProperty(ItemConverterType = typeof(VersionConverter))]
		public Version[] SupportedVersions { get; set; }
	}
}
