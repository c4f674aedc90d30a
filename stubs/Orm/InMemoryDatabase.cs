// Stand-in for the database engine beneath the server's ORM: one in-memory database, tables as row lists,
// one lock for thread safety, generated IDs, and a snapshot for transactions. Nothing is written to disk.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm
{
	public sealed class InMemoryDatabase
	{
		private readonly Dictionary<string, List<object>> _Tables = new Dictionary<string, List<object>>();
		private readonly Dictionary<string, long> _Identities = new Dictionary<string, long>();
		private readonly Dictionary<Type, object> _Components = new Dictionary<Type, object>();

		public object SyncRoot { get; } = new object();

		internal List<object> Rows(string table)
		{
			lock (SyncRoot)
			{
				if (!_Tables.TryGetValue(table, out var rows))
					_Tables[table] = rows = new List<object>();
				return rows;
			}
		}

		internal long NextIdentity(string table)
		{
			lock (SyncRoot)
			{
				_Identities.TryGetValue(table, out var last);
				return _Identities[table] = last + 1;
			}
		}

		/// <summary>One instance of <typeparamref name="T"/> per database, for the platform stand-ins that keep their own state.</summary>
		public T Component<T>(Func<T> create) where T : class
		{
			lock (SyncRoot)
			{
				if (!_Components.TryGetValue(typeof(T), out var component))
					_Components[typeof(T)] = component = create();
				return (T)component;
			}
		}

		internal Dictionary<string, List<object>> TakeSnapshot()
		{
			lock (SyncRoot)
				return _Tables.ToDictionary(t => t.Key, t => new List<object>(t.Value));
		}

		internal void Restore(Dictionary<string, List<object>> snapshot)
		{
			lock (SyncRoot)
			{
				foreach (var table in _Tables)
				{
					table.Value.Clear();
					if (snapshot.TryGetValue(table.Key, out var rows))
						table.Value.AddRange(rows);
				}
			}
		}

		internal void Enter() => Monitor.Enter(SyncRoot);

		internal void Exit() => Monitor.Exit(SyncRoot);
	}
}
