// Stand-in for the ORM's model of the quality database: the tables of one in-memory database.
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model
{
	public class QdbModel
	{
		public QdbModel(InMemoryDatabase database)
		{
			Tables = new QdbTables(database);
		}

		public QdbTables Tables { get; }
	}

	/// <summary>The table accessors; each area of the model adds its tables in a file of its own.</summary>
	public partial class QdbTables
	{
		private readonly InMemoryDatabase _Database;

		public QdbTables(InMemoryDatabase database)
		{
			_Database = database;
		}

		private T Get<T>(System.Func<InMemoryDatabase, T> create) where T : class
		{
			return _Database.Component(() => create(_Database));
		}
	}
}
