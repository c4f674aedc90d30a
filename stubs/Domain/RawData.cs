// Stand-in for the server's domain model of raw data, and its REST mappings (HttpApi.Rest); the raw data issue fills them in.
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.RawData;
using RawDataApi = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Domain.RawData
{
	public enum RawDataEntity { Part, Characteristic, Measurement, Value }

	public class RawDataTargetEntity
	{
		public RawDataTargetEntity(RawDataEntity entity, string uuid)
		{
			Entity = entity;
			Uuid = uuid;
		}

		public RawDataEntity Entity { get; }
		public string Uuid { get; }
	}

	public class RawDataInformation
	{
		public RawDataTargetEntity Target { get; set; }
		public int Key { get; set; }
	}

	public class RawData
	{
		public RawData(RawDataInformation information, byte[] data)
		{
			Information = information;
			Key = information?.Key ?? 0;
			Data = data;
		}

		public RawDataInformation Information { get; }
		public int Key { get; set; }
		public byte[] Data { get; }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.HttpApi.Rest
{
	public static class RawDataMappingExtensions
	{
		public static RawDataEntity FromRest(this RawDataApi.RawDataEntity entity) => (RawDataEntity)entity;
		public static RawDataTargetEntity FromRest(this RawDataApi.RawDataTargetEntity target) => target == null ? null : new RawDataTargetEntity(target.Entity.FromRest(), target.Uuid);
		public static RawDataTargetEntity[] FromRest(this IEnumerable<RawDataApi.RawDataTargetEntity> targets) => targets?.Select(t => t.FromRest()).ToArray();
		public static RawDataInformation FromRest(this RawDataApi.RawDataInformation information) => new RawDataInformation { Target = information.Target.FromRest(), Key = information.Key };
		public static RawDataApi.RawDataTargetEntity ToRest(this RawDataTargetEntity target) => new RawDataApi.RawDataTargetEntity((RawDataApi.RawDataEntity)target.Entity, target.Uuid);
		public static RawDataApi.RawDataInformation[] ToRest(this RawDataInformation[] informations) => informations.Select(i => new RawDataApi.RawDataInformation { Target = i.Target.ToRest(), Key = i.Key }).ToArray();
		public static RawDataApi.RawData[] ToRest(this RawData[] rawData) => rawData.Select(r => new RawDataApi.RawData { Target = r.Information?.Target.ToRest(), Key = r.Key, Data = r.Data }).ToArray();
		public static RawDataApi.ServiceInformation ToRest(this Backend.Application.AppServices.RawDataService.ServiceInformation information) => new RawDataApi.ServiceInformation { Version = information.Version };
	}
}
