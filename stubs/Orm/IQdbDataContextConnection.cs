// Stand-in for the ORM's data context connection: a named view on one in-memory database.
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
		public QdbDataContextConnection(InMemoryDatabase database, string name)
		{
			Database = database ?? throw new ArgumentNullException(nameof(database));
			Name = name;
			Model = new QdbModel(database);
		}

		public string Name { get; }

		public QdbModel Model { get; }

		public InMemoryDatabase Database { get; }

		public void Dispose()
		{ }
	}
}
