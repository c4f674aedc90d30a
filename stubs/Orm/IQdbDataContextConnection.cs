// Stand-in for the ORM's data context connection: a view on one in-memory database.
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm
{
	public interface IQdbDataContextConnection : IDisposable
	{
		QdbModel Model { get; }

		InMemoryDatabase Database { get; }
	}

	public class QdbDataContextConnection : IQdbDataContextConnection
	{
		public QdbDataContextConnection(InMemoryDatabase database)
		{
			Database = database ?? throw new ArgumentNullException(nameof(database));
			Model = new QdbModel(database);
		}

		public QdbModel Model { get; }

		public InMemoryDatabase Database { get; }

		public void Dispose()
		{ }
	}
}
