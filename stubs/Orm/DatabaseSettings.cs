// Stand-in for the server's database settings record, kept once per in-memory database.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm
{
	public partial class DatabaseSettings
	{
		public DateTime EarliestKnownDeletedNotificationDate { get; set; } = new DateTime(1773, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public DateTime LastInspectionPlanModificationTimestamp { get; set; } = DateTime.UtcNow;

		public DateTime LastSecurityModificationTimestamp { get; set; } = DateTime.UtcNow;

		public DateTime LastDatabaseStatisticsTimestamp { get; set; }

		public long AlarmRuleDefinitionVersion { get; set; }

		public static DatabaseSettings Load(IQdbDataContextConnection connection)
		{
			return connection.Database.Component(() => new DatabaseSettings());
		}

		public static DatabaseSettings LoadWithCaching(IQdbDataContextConnection connection)
		{
			return Load(connection);
		}
	}
}
