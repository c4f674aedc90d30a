// Stand-in for the server's quality database connection: owns one in-memory database and hands out data context connections.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm
{
	public partial class QdbConnection : IDisposable
	{
		public QdbConnection() : this(new InMemoryDatabase())
		{ }

		public QdbConnection(InMemoryDatabase database)
		{
			Database = database ?? throw new ArgumentNullException(nameof(database));
		}

		public InMemoryDatabase Database { get; }

		public IQdbDataContextConnection CreateConnection(string name)
		{
			return new QdbDataContextConnection(Database);
		}

		public void Dispose()
		{ }
	}
}
