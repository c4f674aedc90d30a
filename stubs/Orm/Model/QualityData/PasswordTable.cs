// Stand-in for the ORM model's password table of the quality database.
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.QualityData.Mapping;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.QualityData.Tables;
using Zenlelio.WELVIREL.PiWeb.ORM.Conditions;
using Zenlelio.WELVIREL.PiWeb.ORM.Tables;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model
{
	public partial class QdbTables
	{
		public PasswordTable Passwords => Get(d => new PasswordTable(d));
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.QualityData.Mapping
{
	public class Password
	{
		public string User { get; set; }

		/// <summary>The SHA-1 of the password as hex digits; empty for no password.</summary>
		public string Pass { get; set; }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.QualityData.Tables
{
	public class PasswordTable : Table<Password>
	{
		public PasswordTable(InMemoryDatabase database) : base(database, "Passwords")
		{
			User = Column(nameof(Password.User));
			Pass = Column(nameof(Password.Pass));
		}

		public TableColumn User { get; }
		public TableColumn Pass { get; }

		public Password GetPasswordForUser(string userName) => SelectSingle(Condition.IsEqual(User, userName, true));
	}
}
