// Stand-in for opening a quality database file: every file type gets the plain in-memory database, one per file path for the life of the process.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm
{
	public enum QdbConnectionMigrationPolicy { NoMigration, MigrateIfNecessary }

	/// <summary>A connection to a database file; it names the file, nothing more.</summary>
	public sealed class DatabaseFileConnection : IDisposable
	{
		public DatabaseFileConnection(string filePath)
		{
			FilePath = Path.GetFullPath(filePath);
		}

		public string FilePath { get; }

		public void Dispose()
		{ }
	}

	public static class DefaultDbConnectionFactory
	{
		public static DatabaseFileConnection CreateSqlServerCeConnection(string filePath, bool readOnly) => new DatabaseFileConnection(filePath);
		public static DatabaseFileConnection CreateSqLiteConnection(string filePath, bool readOnly) => new DatabaseFileConnection(filePath);
		public static DatabaseFileConnection CreateSqlServerConnectionForDatabaseFile(string filePath, string query, string databaseName) => new DatabaseFileConnection(filePath);
	}

	public partial class QdbConnection
	{
		private static readonly ConcurrentDictionary<string, InMemoryDatabase> _FileDatabases = new ConcurrentDictionary<string, InMemoryDatabase>(StringComparer.Ordinal);

		/// <summary>A connection to the in-memory database of the file; the same path gives the same database. Nothing is migrated or written to the file.</summary>
		public static QdbConnection CreateFrom(DatabaseFileConnection connection, QdbConnectionMigrationPolicy migrationPolicy)
		{
			return new QdbConnection(_FileDatabases.GetOrAdd(connection.FilePath, _ => new InMemoryDatabase()));
		}
	}

	public class DatabaseStatistics
	{
		public DateTime Timestamp { get; set; }
		public int PartCount { get; set; }
		public int CharacteristicCount { get; set; }
		public int MeasurementCount { get; set; }
		public int ValueCount { get; set; }
	}

	public partial class DatabaseSettings
	{
		public DatabaseStatistics Statistics { get; set; }
	}

	public static class DatabaseManager
	{
		public static DatabaseStatistics CalculateDatabaseStatistics(IQdbDataContextConnection connection)
		{
			lock (connection.Database.SyncRoot)
			{
				var store = DataStore.Of(connection.Database).Current;
				return new DatabaseStatistics
				{
					Timestamp = DateTime.UtcNow, PartCount = store.PartCount, CharacteristicCount = store.Plan.Count - store.PartCount, MeasurementCount = store.Measurements.Count, ValueCount = store.ValueCount
				};
			}
		}
	}
}
