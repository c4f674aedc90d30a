// Stand-in for the ORM's table layer: a table is a list of rows in the in-memory database;
// columns map to the row class's properties; conditions are evaluated in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.ORM;
using Zenlelio.WELVIREL.PiWeb.ORM.Conditions;
using Zenlelio.WELVIREL.PiWeb.ORM.Queries;

namespace Zenlelio.WELVIREL.PiWeb.ORM.Tables
{
	public sealed class TableColumn
	{
		private readonly PropertyInfo _Property;

		internal TableColumn(Table table, string name, PropertyInfo property)
		{
			Table = table;
			Name = name;
			_Property = property;
		}

		public Table Table { get; }

		public string Name { get; }

		public object GetValue(object row) => _Property.GetValue(row);

		internal void SetValue(object row, object value) => _Property.SetValue(row, value);

		public override string ToString() => Table.Name + "." + Name;
	}

	public abstract class Table
	{
		private readonly List<TableColumn> _Columns = new List<TableColumn>();
		private readonly List<(Table Child, TableColumn ParentKey, TableColumn ChildKey)> _Cascades = new List<(Table, TableColumn, TableColumn)>();

		protected Table(InMemoryDatabase database, string name)
		{
			Database = database ?? throw new ArgumentNullException(nameof(database));
			Name = name;
		}

		public string Name { get; }

		internal InMemoryDatabase Database { get; }

		public TableColumn[] AllColumns => _Columns.ToArray();

		internal abstract Type RowType { get; }

		protected TableColumn Column(string name, string propertyName = null)
		{
			var property = RowType.GetProperty(propertyName ?? name) ?? throw new ArgumentException($"No property for column {name}.");
			var column = new TableColumn(this, name, property);
			_Columns.Add(column);
			return column;
		}

		/// <summary>Rows of <paramref name="child"/> whose <paramref name="childKey"/> equals a deleted row's <paramref name="parentKey"/> are deleted with it.</summary>
		protected void CascadeDelete(Table child, TableColumn parentKey, TableColumn childKey)
		{
			_Cascades.Add((child, parentKey, childKey));
		}

		internal IReadOnlyList<object> StoredRows
		{
			get
			{
				lock (Database.SyncRoot)
					return Database.Rows(Name).ToList();
			}
		}

		internal IEnumerable<object> Query(Condition condition, IEnumerable<QueryOrder> orders, int limit)
		{
			lock (Database.SyncRoot)
			{
				IEnumerable<object> rows = Database.Rows(Name).Where(r => condition == null || condition.Matches(r)).ToList();
				IOrderedEnumerable<object> ordered = null;
				foreach (var order in orders ?? Enumerable.Empty<QueryOrder>())
				{
					Func<object, object> key = order.Column.GetValue;
					ordered = ordered == null
						? order.Direction == QueryOrderDirection.Ascending ? rows.OrderBy(key, ValueComparer.Default) : rows.OrderByDescending(key, ValueComparer.Default)
						: order.Direction == QueryOrderDirection.Ascending ? ordered.ThenBy(key, ValueComparer.Default) : ordered.ThenByDescending(key, ValueComparer.Default);
				}

				return (ordered ?? rows).Take(limit).ToList();
			}
		}

		internal int DeleteRows(Condition condition)
		{
			lock (Database.SyncRoot)
			{
				var rows = Database.Rows(Name);
				var deleted = rows.Where(r => condition == null || condition.Matches(r)).ToList();
				rows.RemoveAll(deleted.Contains);
				foreach (var (child, parentKey, childKey) in _Cascades)
				{
					var keys = deleted.Select(parentKey.GetValue).ToList();
					if (keys.Count > 0)
						child.DeleteRows(Condition.Contains(childKey, keys));
				}

				return deleted.Count;
			}
		}
	}

	/// <summary>A table of rows of type <typeparamref name="TRow"/>. The store keeps copies, so rows handed out can be changed freely.</summary>
	public class Table<TRow> : Table where TRow : class, new()
	{
		private readonly string _IdentityProperty;

		protected Table(InMemoryDatabase database, string name, string identityProperty = null) : base(database, name)
		{
			_IdentityProperty = identityProperty;
		}

		internal override Type RowType => typeof(TRow);

		private static TRow Copy(object row)
		{
			var copy = new TRow();
			foreach (var property in typeof(TRow).GetProperties().Where(p => p.CanRead && p.CanWrite))
				property.SetValue(copy, property.GetValue(row));
			return copy;
		}

		public IEnumerable<TRow> Select()
		{
			return Select((Condition)null);
		}

		public IEnumerable<TRow> Select(Condition condition)
		{
			return Query(condition, null, int.MaxValue).Select(Copy).ToList();
		}

		public IEnumerable<TRow> Select(TableColumn[] columns, int limit = int.MaxValue, Condition condition = null, params QueryOrder[] orders)
		{
			return Query(condition, orders, limit).Select(Copy).ToList();
		}

		public TRow Insert(TRow row)
		{
			Insert(new[] { row });
			return row;
		}

		public int Insert(IEnumerable<TRow> rows)
		{
			var list = rows.ToList();
			lock (Database.SyncRoot)
			{
				var stored = Database.Rows(Name);
				foreach (var row in list)
				{
					if (_IdentityProperty != null)
					{
						var property = typeof(TRow).GetProperty(_IdentityProperty);
						if (Convert.ToInt64(property.GetValue(row)) == 0)
							property.SetValue(row, Convert.ChangeType(Database.NextIdentity(Name), property.PropertyType));
					}

					stored.Add(Copy(row));
				}
			}

			return list.Count;
		}

		/// <summary>Replaces the stored row that has the same key as <paramref name="row"/>.</summary>
		public int Update(TRow row)
		{
			var key = AllColumns.First();
			lock (Database.SyncRoot)
			{
				var stored = Database.Rows(Name);
				var index = stored.FindIndex(r => ValueComparer.Default.Equals(key.GetValue(r), key.GetValue(row)));
				if (index < 0)
					return 0;
				stored[index] = Copy(row);
				return 1;
			}
		}

		public int Delete(Condition condition)
		{
			return DeleteRows(condition);
		}

		public TRow Project(QueryRow queryResult, SelectQuery query)
		{
			var row = new TRow();
			foreach (var column in query.Columns)
				column.SetValue(row, queryResult[column]);
			return row;
		}

		protected TRow SelectSingle(Condition condition)
		{
			return Select(condition).FirstOrDefault();
		}
	}
}
