// Stand-in for the server's own data endpoint, where measurement data arrives in the real product: it takes parts, characteristics
// and measurements (with values) as JSON in the API's data shapes and hands them to the data backend it is given.
// Paths are written as roundtrip strings ("PPC:/part/sub/char/"), attributes as [{"key": 1, "value": "0.5"}].
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using Newtonsoft.Json;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.HttpApi.Wcf;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using RestApi = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Host
{
	[ServiceContract]
	public interface IDataServiceEndpoint : IRestEndpointNotFound
	{
		[OperationContract, WebInvoke(Method = "POST", UriTemplate = "parts")]
		Message CreateParts(Stream data);

		[OperationContract, WebInvoke(Method = "PUT", UriTemplate = "parts")]
		Message UpdateParts(Stream data);

		[OperationContract, WebInvoke(Method = "DELETE", UriTemplate = "parts?partUuids={partUuids}")]
		Message DeleteParts(string partUuids);

		[OperationContract, WebInvoke(Method = "POST", UriTemplate = "characteristics")]
		Message CreateCharacteristics(Stream data);

		[OperationContract, WebInvoke(Method = "PUT", UriTemplate = "characteristics")]
		Message UpdateCharacteristics(Stream data);

		[OperationContract, WebInvoke(Method = "DELETE", UriTemplate = "characteristics?charUuids={charUuids}")]
		Message DeleteCharacteristics(string charUuids);

		[OperationContract, WebInvoke(Method = "POST", UriTemplate = "measurements")]
		Message CreateMeasurements(Stream data);

		[OperationContract, WebInvoke(Method = "PUT", UriTemplate = "measurements")]
		Message UpdateMeasurements(Stream data);

		[OperationContract, WebInvoke(Method = "DELETE", UriTemplate = "measurements?measurementUuids={measurementUuids}")]
		Message DeleteMeasurements(string measurementUuids);
	}

	[HttpApi.Wcf.Behaviors.RestServiceErrorHandlerBehavior]
	public class DataServiceEndpoint : RestEndpointNotFound, IDataServiceEndpoint
	{
		private sealed class PathConverter : JsonConverter<RestApi.PathInformation>
		{
			public override void WriteJson(JsonWriter writer, RestApi.PathInformation value, JsonSerializer serializer) => writer.WriteValue(value?.ToString());

			public override RestApi.PathInformation ReadJson(JsonReader reader, Type objectType, RestApi.PathInformation existingValue, bool hasExistingValue, JsonSerializer serializer)
			{
				var text = (string)reader.Value;
				var separator = text?.IndexOf(":/", StringComparison.Ordinal) ?? -1;
				if (separator < 0)
					throw new FormatException($"'{text}' is no roundtrip path such as 'PC:/part/characteristic/'.");
				var names = text.Substring(separator + 2).TrimEnd('/').Split('/');
				return new RestApi.PathInformation(text.Substring(0, separator).Select((type, i) =>
					new RestApi.PathElement(type == 'P' ? RestApi.InspectionPlanEntity.Part : RestApi.InspectionPlanEntity.Characteristic, names[i])).ToArray());
			}
		}

		private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { Converters = { new PathConverter() } };

		private readonly IDataServiceBackend _Backend;

		public DataServiceEndpoint(IDataServiceBackend backend)
		{
			_Backend = backend ?? throw new ArgumentNullException(nameof(backend));
		}

		private static T[] Read<T>(Stream data)
		{
			using (var reader = new StreamReader(data))
				return JsonConvert.DeserializeObject<T[]>(reader.ReadToEnd(), Settings) ?? throw new ArgumentException("The body holds no items.");
		}

		private Message Run(Action write)
		{
			write();
			return RestServerHelper.BuildStatusOnlyResponseMessage();
		}

		private Message ChangeInspectionPlan<T>(Stream data, Func<InspectionPlanBase[], InspectionPlanChanges> changes) where T : RestApi.InspectionPlanBase
		{
			return Run(() => _Backend.InspectionPlanUpdate(changes(Read<T>(data).Select(InspectionPlanBaseMappingExtensions.FromRest).ToArray())));
		}

		private Message DeleteInspectionPlan(string uuids)
		{
			return Run(() => _Backend.InspectionPlanUpdate(new InspectionPlanChanges { DeleteByUuid = RestClientHelper.ConvertStringToGuidList(uuids).ToArray() }));
		}

		public Message CreateParts(Stream data) => ChangeInspectionPlan<RestApi.InspectionPlanPart>(data, items => new InspectionPlanChanges { Insert = items });

		public Message UpdateParts(Stream data) => ChangeInspectionPlan<RestApi.InspectionPlanPart>(data, items => new InspectionPlanChanges { Update = items });

		public Message DeleteParts(string partUuids) => DeleteInspectionPlan(partUuids);

		public Message CreateCharacteristics(Stream data) => ChangeInspectionPlan<RestApi.InspectionPlanCharacteristic>(data, items => new InspectionPlanChanges { Insert = items });

		public Message UpdateCharacteristics(Stream data) => ChangeInspectionPlan<RestApi.InspectionPlanCharacteristic>(data, items => new InspectionPlanChanges { Update = items });

		public Message DeleteCharacteristics(string charUuids) => DeleteInspectionPlan(charUuids);

		public Message CreateMeasurements(Stream data) => Run(() => _Backend.DataUpdate(DataChanges.CreateInsert(Read<RestApi.DataMeasurement>(data).FromRest())));

		public Message UpdateMeasurements(Stream data) => Run(() => _Backend.DataUpdate(DataChanges.CreateUpdate(Read<RestApi.DataMeasurement>(data).FromRest())));

		public Message DeleteMeasurements(string measurementUuids) => Run(() => _Backend.DeleteByMeasurementUuids(RestClientHelper.ConvertStringToGuidList(measurementUuids).ToArray()));
	}
}
