// Stand-in for the server's domain model of raw data, and its REST mappings (HttpApi.Rest).
using System;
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
		public string FileName { get; set; }
		public string MimeType { get; set; }
		public int Size { get; set; }
		public Guid MD5 { get; set; }
		public DateTime Created { get; set; }
		public DateTime LastModified { get; set; }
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

		public static RawDataInformation FromRest(this RawDataApi.RawDataInformation information) => new RawDataInformation
		{
			Target = information.Target.FromRest(), Key = information.Key, FileName = information.FileName, MimeType = information.MimeType,
			Size = information.Size, MD5 = information.MD5, Created = information.Created, LastModified = information.LastModified
		};

		public static RawDataApi.RawDataTargetEntity ToRest(this RawDataTargetEntity target) => new RawDataApi.RawDataTargetEntity((RawDataApi.RawDataEntity)target.Entity, target.Uuid);
		public static RawDataApi.RawDataInformation[] ToRest(this RawDataInformation[] informations) => informations.Select(i => Fill(new RawDataApi.RawDataInformation(), i, i.Key)).ToArray();
		public static RawDataApi.RawData[] ToRest(this RawData[] rawData) => rawData.Select(r => Fill(new RawDataApi.RawData { Data = r.Data }, r.Information, r.Key)).ToArray();
		public static RawDataApi.ServiceInformation ToRest(this Backend.Application.AppServices.RawDataService.ServiceInformation information) => new RawDataApi.ServiceInformation { Version = information.Version };

		private static T Fill<T>(T rest, RawDataInformation information, int key) where T : RawDataApi.RawDataInformation
		{
			rest.Target = information.Target.ToRest();
			rest.Key = key;
			rest.FileName = information.FileName;
			rest.MimeType = information.MimeType;
			rest.Size = information.Size;
			rest.MD5 = information.MD5;
			rest.Created = information.Created;
			rest.LastModified = information.LastModified;
			return rest;
		}
	}
}
