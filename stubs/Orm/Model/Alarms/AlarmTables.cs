// Stand-in for the ORM model's alarm rule and alarm rule definition tables and rows; a change of the definitions raises
// DatabaseSettings.AlarmRuleDefinitionVersion, as the database does; an alarm rule's uuid is its key.
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Tables;
using Zenlelio.WELVIREL.PiWeb.ORM.Conditions;
using Zenlelio.WELVIREL.PiWeb.ORM.Tables;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model
{
	public partial class QdbTables
	{
		public AlarmRuleTable AlarmRule => Get(d => new AlarmRuleTable(d));

		public AlarmRuleDefinitionTable AlarmRuleDefinition => Get(d => new AlarmRuleDefinitionTable(d));
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping
{
	public enum AlarmRuleStatus
	{
		Active,
		Inactive
	}

	public class AlarmRule
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public string OwnerName { get; set; }
		public Guid PartUuid { get; set; }
		public Guid AlarmRuleDefinitionUuid { get; set; }
		public AlarmRuleStatus Status { get; set; }
		public string Language { get; set; }
		public string PropertyConfiguration { get; set; }
	}

	public class AlarmRuleDefinition
	{
		public int ID { get; set; }
		public Guid Uuid { get; set; }
		public byte[] Package { get; set; }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Tables
{
	public class AlarmRuleTable : Table<Mapping.AlarmRule>
	{
		public AlarmRuleTable(InMemoryDatabase database) : base(database, "AlarmRule")
		{
			Uuid = Column(nameof(Uuid));
			OwnerName = Column(nameof(OwnerName));
			PartUuid = Column(nameof(PartUuid));
		}

		public TableColumn Uuid { get; }
		public TableColumn OwnerName { get; }
		public TableColumn PartUuid { get; }

		private Condition Owner(string userName) => Condition.UserNameStringMatch(OwnerName, userName, true);

		public IEnumerable<Mapping.AlarmRule> Select(string userName) => Select(Owner(userName));

		public Mapping.AlarmRule Select(Guid uuid, string userName) => SelectSingle(Condition.And(Condition.IsEqual(Uuid, uuid), Owner(userName)));

		public IEnumerable<Mapping.AlarmRule> SelectByPart(Guid partUuid, string userName) => Select(Condition.And(Condition.IsEqual(PartUuid, partUuid), Owner(userName)));

		/// <summary>Inserts the rule; a uuid that is stored already fails, as the table's key does in the database.</summary>
		public new Mapping.AlarmRule Insert(Mapping.AlarmRule row)
		{
			lock (Database.SyncRoot)
				return SelectSingle(Condition.IsEqual(Uuid, row.Uuid)) == null ? base.Insert(row) : throw new InvalidOperationException($"An alarm rule with the uuid '{row.Uuid}' exists already.");
		}

		public int Delete(Guid uuid) => Delete(Condition.IsEqual(Uuid, uuid));
	}

	public class AlarmRuleDefinitionTable : Table<Mapping.AlarmRuleDefinition>
	{
		public AlarmRuleDefinitionTable(InMemoryDatabase database) : base(database, "AlarmRuleDefinition", nameof(Mapping.AlarmRuleDefinition.ID))
		{
			ID = Column(nameof(ID));
			Uuid = Column(nameof(Uuid));
		}

		public TableColumn ID { get; }
		public TableColumn Uuid { get; }

		private T Changed<T>(T result)
		{
			lock (Database.SyncRoot)
				Database.Component(() => new DatabaseSettings()).AlarmRuleDefinitionVersion++;
			return result;
		}

		public Mapping.AlarmRuleDefinition Select(Guid uuid) => SelectSingle(Condition.IsEqual(Uuid, uuid));

		public new Mapping.AlarmRuleDefinition Insert(Mapping.AlarmRuleDefinition row) => Changed(base.Insert(row));

		public new int Update(Mapping.AlarmRuleDefinition row) => Changed(base.Update(row));

		public int Delete(Guid uuid) => Changed(Delete(Condition.IsEqual(Uuid, uuid)));
	}
}
