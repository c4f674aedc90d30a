// Stand-in for the PiWeb API's raw data service types and raw data filter conditions (API client library); the raw data issue fills them in.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public class ServiceInformation
	{
		public string Version { get; set; }
	}

	public enum RawDataEntity { Part, Characteristic, Measurement, Value }

	public class RawDataTargetEntity
	{
		public RawDataTargetEntity()
		{ }

		public RawDataTargetEntity(RawDataEntity entity, string uuid)
		{
			Entity = entity;
			Uuid = uuid;
		}

		public RawDataEntity Entity { get; set; }
		public string Uuid { get; set; }
	}

	public class RawDataInformation
	{
		public RawDataTargetEntity Target { get; set; }
		public int Key { get; set; }
	}

	public class RawData : RawDataInformation
	{
		public byte[] Data { get; set; }
	}

	public class RawDataSelector
	{
		public int Key { get; set; }
		public RawDataTargetEntity Target { get; set; }
	}

	public class RawDataListParameters
	{
		public RawDataTargetEntity[] Targets { get; set; } = new RawDataTargetEntity[0];
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions
{
	/// <summary>A filter over raw data information; each kind of condition builds its filter tree.</summary>
	public abstract class FilterCondition
	{
		public abstract Common.Data.FilterString.Tree.FilterTree BuildFilterTree();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data.FilterString.Tree
{
	public sealed class FilterTree
	{ }
}

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data.FilterString.Formatter
{
	public class FilterTreeFormatter
	{
		public string FormatString(Tree.FilterTree tree) => throw new NotSupportedException("Raw data filters are not supported by the in-memory stand-in yet.");
	}
}
