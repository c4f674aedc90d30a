// Stand-in for the ORM's queries: a select runs in memory and hands back an IDataReader over a DataTable.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model;
using Zenlelio.WELVIREL.PiWeb.ORM.Conditions;
using Zenlelio.WELVIREL.PiWeb.ORM.Tables;

namespace Zenlelio.WELVIREL.PiWeb.ORM.Queries
{
	public enum QueryOrderDirection
	{
		Ascending,
		Descending
	}

	public sealed class QueryOrder
	{
		public QueryOrder(QueryOrderDirection direction, TableColumn column)
		{
			Direction = direction;
			Column = column;
		}

		public QueryOrderDirection Direction { get; }

		public TableColumn Column { get; }
	}

	/// <summary>One row of a query's result, by column.</summary>
	public sealed class QueryRow
	{
		private readonly Dictionary<TableColumn, object> _Values;

		internal QueryRow(Dictionary<TableColumn, object> values)
		{
			_Values = values;
		}

		public object this[TableColumn column] => _Values[column];
	}

	public class SelectQuery
	{
		public SelectQuery(QdbModel model, Table table, TableColumn[] columns, Condition condition = null, QueryOrder[] orders = null, int limit = int.MaxValue)
		{
			Table = table ?? throw new ArgumentNullException(nameof(table));
			Columns = columns ?? table.AllColumns;
			Condition = condition;
			Orders = orders;
			Limit = limit;
		}

		public Table Table { get; }

		public TableColumn[] Columns { get; }

		public Condition Condition { get; }

		public QueryOrder[] Orders { get; }

		public int Limit { get; }

		public IDataReader Execute(IQdbDataContextConnection connection)
		{
			var result = new DataTable();
			for (var i = 0; i < Columns.Length; i++)
				result.Columns.Add("c" + i, typeof(object));
			foreach (var row in Table.Query(Condition, Orders, Limit))
				result.Rows.Add(Columns.Select(c => c.GetValue(row) ?? DBNull.Value).ToArray());
			return result.CreateDataReader();
		}

		public QueryRow this[IDataReader reader]
		{
			get
			{
				var values = new Dictionary<TableColumn, object>();
				for (var i = 0; i < Columns.Length; i++)
					values[Columns[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
				return new QueryRow(values);
			}
		}
	}

	public static class Aggregation<T>
	{
		public static AggregationQuery<T> Count(Table table, TableColumn column, Condition condition)
		{
			return new AggregationQuery<T>(() => (T)Convert.ChangeType(table.Query(condition, null, int.MaxValue).Count(r => column.GetValue(r) != null), typeof(T)));
		}
	}

	public sealed class AggregationQuery<T>
	{
		private readonly Func<T> _Compute;

		internal AggregationQuery(Func<T> compute)
		{
			_Compute = compute;
		}

		public T Execute(IQdbDataContextConnection connection) => _Compute();
	}
}
