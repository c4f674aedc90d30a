// Stand-in for the server's configuration, security and admin backends: users, authorities and ACLs in the security snapshot, passwords in the password table, settings per user.
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using QdbSecurityService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.QualityData.Mapping;
using Zenlelio.WELVIREL.PiWeb.Common.Extensions;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.ORM.Conditions;
using DomainConfiguration = Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration.Configuration;


namespace Zenlelio.WELVIREL.PiWeb.Backend.Orm
{
	public partial class DatabaseSettings
	{
		/// <summary>Database once the database has users: sign-in is checked against them; Disabled before.</summary>
		public SecurityMode SecurityMode { get; set; } = SecurityMode.Disabled;
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.Security
{
	public partial class SecuritySnapshot
	{
		public List<Authority> Authorities { get; } = new List<Authority>();
		public Dictionary<Guid, AclEntry[]> PartAcls { get; } = new Dictionary<Guid, AclEntry[]>();
		public Dictionary<Guid, AclEntry[]> CatalogueAcls { get; } = new Dictionary<Guid, AclEntry[]>();
		public AclEntry[] ConfigurationAcl { get; set; } = new AclEntry[0];
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.ConfigurationService
{
	/// <summary>The settings of each user of one database, by user name without case.</summary>
	internal sealed class UserSettings
	{
		public readonly Dictionary<string, Dictionary<string, string>> ByUser = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		public static UserSettings Of(IQdbDataContextConnection connection) => connection.Database.Component(() => new UserSettings());
	}

	public class ConfigurationService
	{
		private readonly IQdbDataContextConnection _Connection;
		private readonly SecurityContext _SecurityContext;
		private readonly DataService.DataService _DataService;

		public ConfigurationService(IQdbDataContextConnection connection, SecurityContext securityContext, ILog log, Timing timing, DataService.DataService dataService)
		{
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_SecurityContext = securityContext ?? throw new ArgumentNullException(nameof(securityContext));
			_DataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
		}

		/// <summary>Adds the attribute definitions or replaces those with the same key; adds the catalogs or replaces those with the same uuid. The rest stays.</summary>
		public void Initialize(DomainConfiguration configuration, IEnumerable<Domain.Data.Catalogs.Catalog> catalogs)
		{
			var existing = _DataService.ConfigurationSearch();
			var entries = configuration == null ? new List<ConfigurationChangeEntry>()
				: DomainConfiguration.Entities.SelectMany(e => configuration.GetDefinitions(e).Select(d => new ConfigurationChangeEntry(e, d))).ToList();
			_DataService.ConfigurationUpdate(new ConfigurationUpdateChanges
			{
				Insert = entries.Where(e => existing.GetDefinition(e.Definition.Key) == null).ToArray(), Update = entries.Where(e => existing.GetDefinition(e.Definition.Key) != null).ToArray()
			});

			var list = catalogs.OrEmpty().ToList();
			var stored = new HashSet<Guid>(_DataService.CatalogueSearch(new CatalogueSearchCriteria()).Select(c => c.Uuid));
			_DataService.CatalogueUpdate(new CatalogueChanges
			{
				DeleteCatalogue = list.Where(c => stored.Contains(c.Uuid)).Select(c => new CatalogueDeleteChanges { Catalogue = c.Uuid }).ToArray(),
				CreateCatalogue = list.Select(c => new CatalogueCreateChanges { Catalog = c, Attributes = c.ValidAttributes }).ToArray(),
				AppendToCatalogue = list.Select(c => new CatalogueAppendToCatalogue { ToCatalogue = c.Uuid, CatalogEntries = c.CatalogEntries }).ToArray()
			});
		}

		/// <summary>The setting of the signed-in user; null when it has none.</summary>
		public string ReadUserSetting(string name)
		{
			var store = UserSettings.Of(_Connection);
			lock (_Connection.Database.SyncRoot)
				return store.ByUser.TryGetValue(_SecurityContext.UserName, out var settings) && settings.TryGetValue(name, out var value) ? value : null;
		}

		/// <summary>Stores the setting for the signed-in user; null removes it.</summary>
		public void WriteUserSetting(string name, string value)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));
			var store = UserSettings.Of(_Connection);
			lock (_Connection.Database.SyncRoot)
			{
				if (!store.ByUser.TryGetValue(_SecurityContext.UserName, out var settings))
					store.ByUser[_SecurityContext.UserName] = settings = new Dictionary<string, string>();
				if (value == null)
					settings.Remove(name);
				else
					settings[name] = value;
			}
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.SecurityService
{
	/// <summary>
	/// Users, authorities and ACLs of one database. Users and authorities are found by name without case; a rename carries the password,
	/// the memberships, the ACL entries and the user settings along. The first user switches sign-in checking on.
	/// </summary>
	public class SecurityService
	{
		private readonly IQdbDataContextConnection _Connection;
		private readonly SecurityContext _SecurityContext;
		private readonly IAuditLog _AuditLog;
		private readonly SecuritySnapshot _Snapshot;

		public SecurityService(IQdbDataContextConnection connection, SecurityContext securityContext, ILog log, Timing timing, IAuditLog auditLog)
		{
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_SecurityContext = securityContext;
			_AuditLog = auditLog;
			_Snapshot = CacheHandler.GetSecuritySnapshot(connection);
		}

		private static bool Same(string x, string y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase);

		private static string Name(string name) => string.IsNullOrWhiteSpace(name) ? throw new ArgumentException("A name must not be empty.") : name;

		private static AclEntry[] Copy(AclEntry[] entries) => entries.OrEmpty().Select(e => new AclEntry { Authority = e.Authority, Permissions = e.Permissions }).ToArray();

		private T Read<T>(Func<SecuritySnapshot, T> read)
		{
			lock (_Connection.Database.SyncRoot)
				return read(_Snapshot);
		}

		private void Write(string action, Action<SecuritySnapshot> write)
		{
			lock (_Connection.Database.SyncRoot)
			{
				write(_Snapshot);
				var settings = DatabaseSettings.Load(_Connection);
				settings.SecurityMode = _Snapshot.Users.Count > 0 ? SecurityMode.Database : SecurityMode.Disabled;
				settings.LastSecurityModificationTimestamp = DateTime.UtcNow;
			}

			_AuditLog?.Write(_SecurityContext?.UserName, action);
		}

		private static SecurityUser FindUser(SecuritySnapshot snapshot, string name) =>
			snapshot.Users.FirstOrDefault(u => Same(u.Name, name)) ?? throw new InvalidOperationException($"There is no user '{name}'.");

		private static Authority FindAuthority(SecuritySnapshot snapshot, string name) =>
			snapshot.Authorities.FirstOrDefault(a => Same(a.Name, name)) ?? throw new InvalidOperationException($"There is no authority '{name}'.");

		public ServiceInformation ServiceInformation() => Read(s => new ServiceInformation { Version = "1.0", SecurityEnabled = DatabaseSettings.Load(_Connection).SecurityMode == SecurityMode.Database });

		public User[] GetUsers() => Read(s => s.Users.OrderBy(u => u.Name, StringComparer.OrdinalIgnoreCase).Select(u => new User { Name = u.Name, Enabled = u.Enabled }).ToArray());

		public void UpdateUsers(UpdateUsers update) => Write("updated users", s =>
		{
			foreach (var user in update?.Users.OrEmpty().Select(u => new SecurityUser { Name = Name(u.Name), Enabled = u.Enabled }).ToList() ?? new List<SecurityUser>())
			{
				var stored = s.Users.FirstOrDefault(u => Same(u.Name, user.Name));
				if (stored == null)
					s.Users.Add(user);
				else
					stored.Enabled = user.Enabled;
			}
		});

		public void ChangeUserPassword(ChangeUserPassword change) => Write($"changed the password of {change.UserName}", s =>
		{
			var user = FindUser(s, change.UserName);
			var passwords = _Connection.Model.Tables.Passwords;
			passwords.Delete(Condition.IsEqual(passwords.User, user.Name, true));
			passwords.Insert(new Password { User = user.Name, Pass = string.IsNullOrEmpty(change.NewPassword) ? "" : StringHashTools.ComputeSHA1BinHex(change.NewPassword) });
		});

		public void ChangeUserName(ChangeUserName change) => Write($"renamed the user {change.OldName} to {change.NewName}", s =>
		{
			var user = FindUser(s, change.OldName);
			var newName = Name(change.NewName);
			if (s.Users.Any(u => u != user && Same(u.Name, newName)))
				throw new InvalidOperationException($"There is a user '{newName}' already.");
			var oldName = user.Name;
			user.Name = newName;
			foreach (var authority in s.Authorities)
				authority.Users = authority.Users.OrEmpty().Select(u => Same(u, oldName) ? newName : u).ToArray();
			var passwords = _Connection.Model.Tables.Passwords;
			var password = passwords.GetPasswordForUser(oldName);
			passwords.Delete(Condition.IsEqual(passwords.User, oldName, true));
			if (password != null)
				passwords.Insert(new Password { User = newName, Pass = password.Pass });
			var settings = ConfigurationService.UserSettings.Of(_Connection).ByUser;
			if (settings.TryGetValue(oldName, out var own))
			{
				settings.Remove(oldName);
				settings[newName] = own;
			}
		});

		public Authority[] GetAuthorities() => Read(s => s.Authorities.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).Select(a => new Authority { Name = a.Name, Users = a.Users.OrEmpty().ToArray() }).ToArray());

		public void UpdateAuthorities(UpdateAuthorities update) => Write("updated authorities", s =>
		{
			foreach (var authority in update?.Authorities.OrEmpty().Select(a => new Authority { Name = Name(a.Name), Users = a.Users.OrEmpty().ToArray() }).ToList() ?? new List<Authority>())
			{
				s.Authorities.RemoveAll(a => Same(a.Name, authority.Name));
				s.Authorities.Add(authority);
			}
		});

		public void ChangeAuthorityName(ChangeAuthorityName change) => Write($"renamed the authority {change.OldName} to {change.NewName}", s =>
		{
			var authority = FindAuthority(s, change.OldName);
			var newName = Name(change.NewName);
			if (s.Authorities.Any(a => a != authority && Same(a.Name, newName)))
				throw new InvalidOperationException($"There is an authority '{newName}' already.");
			var oldName = authority.Name;
			authority.Name = newName;
			foreach (var entry in s.PartAcls.Values.Concat(s.CatalogueAcls.Values).Append(s.ConfigurationAcl).SelectMany(e => e).Where(e => Same(e.Authority, oldName)))
				entry.Authority = newName;
		});

		public Acl[] GetAcls() => Read(s => s.PartAcls.Select(a => new Acl { Part = a.Key, Entries = Copy(a.Value) }).ToArray());

		/// <summary>The ACL of the part; without entries when it has none.</summary>
		public Acl GetAcl(GetAcl acl) => Read(s => new Acl { Part = acl.Part, Entries = Copy(s.PartAcls.TryGetValue(acl.Part, out var entries) ? entries : null) });

		public CatalogueAcl[] GetCatalogueAcls() => Read(s => s.CatalogueAcls.Select(a => new CatalogueAcl { Catalogue = a.Key, Entries = Copy(a.Value) }).ToArray());

		public CatalogueAcl GetCatalogueAcl(GetCatalogueAcl acl) =>
			Read(s => new CatalogueAcl { Catalogue = acl.Catalogue, Entries = Copy(s.CatalogueAcls.TryGetValue(acl.Catalogue, out var entries) ? entries : null) });

		/// <summary>The database has one configuration ACL; the request selects nothing.</summary>
		public ConfigurationAcl GetConfigurationAcl(GetConfigurationAcl acl) => Read(s => new ConfigurationAcl { Entries = Copy(s.ConfigurationAcl) });

		public void UpdateAcls(UpdateAclChanges update) => Write("updated ACLs", s =>
		{
			void Set(Dictionary<Guid, AclEntry[]> acls, Guid key, AclEntry[] entries)
			{
				if (entries.IsNullOrEmpty())
					acls.Remove(key);
				else
					acls[key] = Copy(entries);
			}

			foreach (var acl in update.Acls.OrEmpty())
				Set(s.PartAcls, acl.Part, acl.Entries);
			foreach (var acl in update.CatalogueAcls.OrEmpty())
				Set(s.CatalogueAcls, acl.Catalogue, acl.Entries);
			if (update.ConfigurationAcl != null)
				s.ConfigurationAcl = Copy(update.ConfigurationAcl.Entries);
		});
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.AdminService
{
	public class AdminService
	{
		private readonly IQdbDataContextConnection _Connection;

		public AdminService(IQdbDataContextConnection connection, SecurityContext securityContext, ILog log, Timing timing)
		{
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		/// <summary>How many parts, characteristics, measurements, values and users the database holds now.</summary>
		public QdbAdminService.UsageInformation GetUsageStatistics()
		{
			var statistics = DatabaseManager.CalculateDatabaseStatistics(_Connection);
			lock (_Connection.Database.SyncRoot)
				return new QdbAdminService.UsageInformation
				{
					Timestamp = statistics.Timestamp, PartCount = statistics.PartCount, CharacteristicCount = statistics.CharacteristicCount, MeasurementCount = statistics.MeasurementCount,
					ValueCount = statistics.ValueCount, UserCount = CacheHandler.GetSecuritySnapshot(_Connection).Users.Count
				};
		}
	}
}
