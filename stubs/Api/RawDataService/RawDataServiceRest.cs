// Stand-in for the PiWeb API's raw data service types, raw data filter conditions and the filter tree with its formatter (API client library).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data.FilterString.Tree;

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public class ServiceInformation
	{
		public string Version { get; set; }
	}

	public enum RawDataEntity { Part, Characteristic, Measurement, Value }

	/// <summary>What raw data belongs to: a part, characteristic or measurement by its uuid, a value by "measurement uuid|characteristic uuid".</summary>
	public class RawDataTargetEntity
	{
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
		public string FileName { get; set; }
		public string MimeType { get; set; }
		public int Size { get; set; }
		public Guid MD5 { get; set; }
		public DateTime Created { get; set; }
		public DateTime LastModified { get; set; }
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
	/// <summary>The fields of raw data information a filter compares.</summary>
	public enum RawDataField { Key, FileName, MimeType, Size, MD5, Created, LastModified }

	public enum FilterOperation { Equal, NotEqual, LessThan, LessThanOrEqual, GreaterThan, GreaterThanOrEqual }

	/// <summary>A filter over raw data information; each kind of condition builds its filter tree.</summary>
	public abstract class FilterCondition
	{
		public abstract FilterTree BuildFilterTree();
	}

	/// <summary>Compares a field with a value: numbers and dates by value, text without case.</summary>
	public sealed class FieldCondition : FilterCondition
	{
		private static readonly string[] Operators = { "eq", "ne", "lt", "le", "gt", "ge" };

		private readonly RawDataField _Field;
		private readonly FilterOperation _Operation;
		private readonly object _Value;

		public FieldCondition(RawDataField field, FilterOperation operation, object value)
		{
			_Field = field;
			_Operation = operation;
			_Value = value;
		}

		public override FilterTree BuildFilterTree()
		{
			var value = _Value is DateTime time ? time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(_Value, CultureInfo.InvariantCulture);
			return new FilterTree(Operators[(int)_Operation], new FilterTree(_Field.ToString()), FilterTree.Text(value));
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data.FilterString.Tree
{
	/// <summary>A node of a filter: an operation or field name with its arguments, or a text value.</summary>
	public sealed class FilterTree
	{
		public FilterTree(string name, params FilterTree[] arguments)
		{
			Name = name;
			Arguments = arguments;
		}

		private FilterTree(string value)
		{
			Value = value;
			Arguments = new FilterTree[0];
		}

		public string Name { get; }
		public string Value { get; }
		public IReadOnlyList<FilterTree> Arguments { get; }

		public static FilterTree Text(string value) => new FilterTree(value ?? "");
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data.FilterString.Formatter
{
	using Tree;

	/// <summary>Writes a filter tree as text: <c>name</c>, <c>name(argument,…)</c>, or a value in single quotes (a quote doubled inside).</summary>
	public class FilterTreeFormatter
	{
		public string FormatString(FilterTree tree)
		{
			if (tree.Name == null)
				return "'" + tree.Value.Replace("'", "''") + "'";
			return tree.Arguments.Count == 0 ? tree.Name : tree.Name + "(" + string.Join(",", tree.Arguments.Select(FormatString)) + ")";
		}
	}
}
