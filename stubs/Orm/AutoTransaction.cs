// Stand-in for the ORM's transaction: holds the database lock, nests, and restores the snapshot
// taken by the outermost transaction when that one ends without a commit.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm
{
	public sealed class AutoTransaction : Transaction.ITransaction
	{
		[ThreadStatic]
		private static Dictionary<InMemoryDatabase, int> _Depths;

		private readonly InMemoryDatabase _Database;
		private readonly Dictionary<string, List<object>> _Snapshot;
		private bool _Committed;
		private bool _Disposed;

		private AutoTransaction(InMemoryDatabase database)
		{
			_Database = database;
			_Database.Enter();
			_Depths ??= new Dictionary<InMemoryDatabase, int>();
			_Depths.TryGetValue(database, out var depth);
			_Depths[database] = depth + 1;
			if (depth == 0)
				_Snapshot = database.TakeSnapshot();
		}

		public static AutoTransaction BeginTransaction(IQdbDataContextConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			return new AutoTransaction(connection.Database);
		}

		public void Commit()
		{
			_Committed = true;
		}

		public void Dispose()
		{
			if (_Disposed)
				return;
			_Disposed = true;
			try
			{
				_Depths[_Database]--;
				if (_Snapshot != null && !_Committed)
					_Database.Restore(_Snapshot);
			}
			finally
			{
				_Database.Exit();
			}
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Transaction
{
	public interface ITransaction : IDisposable
	{
		void Commit();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.ORM
{
	public interface ITransactionFactory
	{
		Backend.Orm.Transaction.ITransaction BeginTransaction();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm
{
	/// <summary>Begins the transactions of one connection.</summary>
	public class ConnectionTransactionFactory : ORM.ITransactionFactory
	{
		private readonly IQdbDataContextConnection _Connection;

		public ConnectionTransactionFactory(IQdbDataContextConnection connection)
		{
			_Connection = connection;
		}

		public Transaction.ITransaction BeginTransaction() => AutoTransaction.BeginTransaction(_Connection);
	}
}
