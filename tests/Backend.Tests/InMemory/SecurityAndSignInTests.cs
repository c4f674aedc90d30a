/*
 * Covers the security, configuration and admin services, and how the credential given to
 * Initialize decides access. A file is secured by adding users through an anonymous open; from
 * then on each client's credential is checked on every call, with user names matched regardless of
 * case. The remaining tests use connection-backed databases for authorities, ACLs, settings and
 * usage counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using QdbSecurityService;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter;
using static QdbSecurityService.Permissions;
using static Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory.TestData;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory
{
	/// <summary>The security, configuration and admin clients, and sign-in with the database's users.</summary>
	public class SecurityAndSignInTests
	{
		private static InMemoryQualityDatabase Open(string path, string user, string password)
		{
			var database = new InMemoryQualityDatabase();
			// A null user opens without a credential; otherwise the name and password are passed
			// as a NetworkCredential.
			database.Initialize(new Uri(path), user == null ? null : new NetworkCredential(user, password), QdbConnectionMigrationPolicy.NoMigration);
			return database;
		}

		private static UpdateUsers Users(params User[] users) => new UpdateUsers { Users = users };

		/// <summary>A database file with the users alice (password "secret") and bob (no password).</summary>
		private static string Secured()
		{
			var path = TempFile(".dfs");
			// The anonymous open may add users while none exist, and both users start without a
			// password.
			Open(path, null, null).SecurityService.UpdateUsers(Users(new User { Name = "alice" }, new User { Name = "bob" }));
			// alice signs in with her empty starting password and sets her own.
			Open(path, "alice", "").SecurityService.ChangeUserPassword(new ChangeUserPassword { UserName = "alice", NewPassword = "secret" });
			return path;
		}

		private static AclEntry[] Entries(string authority, Permissions permissions) => new[] { new AclEntry { Authority = authority, Permissions = permissions } };

		[Fact]
		public void SecurityServiceKeepsAuthoritiesAndAcls()
		{
			var security = Static().SecurityService;
			// A connection-backed database reports security as off.
			Assert.False(security.ServiceInformation().SecurityEnabled);
			security.UpdateAuthorities(new UpdateAuthorities { Authorities = new[] { new Authority { Name = "Inspectors", Users = new[] { "alice" } }, new Authority { Name = "Guests" } } });
			var part = Guid.NewGuid();
			var catalogue = Guid.NewGuid();
			security.UpdateAcls(new UpdateAclChanges
			{
				Acls = new[] { new Acl { Part = part, Entries = Entries("Inspectors", Read | Write) } },
				CatalogueAcls = new[] { new CatalogueAcl { Catalogue = catalogue, Entries = Entries("Guests", Read) } },
				ConfigurationAcl = new ConfigurationAcl { Entries = Entries("Inspectors", Read) }
			});
			// The old name is given in lower case yet matches Inspectors, and the new name appears
			// in the part and configuration ACL entries read below.
			security.ChangeAuthorityName(new ChangeAuthorityName { OldName = "inspectors", NewName = "Checkers" });

			Assert.Equal(new[] { "Checkers", "Guests" }, security.GetAuthorities(new GetAuthorities()).Select(a => a.Name));
			Assert.Equal(part, security.GetAcls(new GetAcls()).Single().Part);
			var entry = security.GetAcl(new GetAcl { Part = part }).Entries.Single();
			Assert.Equal(("Checkers", Read | Write), (entry.Authority, entry.Permissions));
			Assert.Equal(catalogue, security.GetCatalogueAcls(new GetCatalogueAcls()).Single().Catalogue);
			Assert.Equal("Guests", security.GetCatalogueAcl(new GetCatalogueAcl { Catalogue = catalogue }).Entries.Single().Authority);
			Assert.Equal("Checkers", security.GetConfigurationAcl(new GetConfigurationAcl()).Entries.Single().Authority);
		}

		[Fact]
		public async Task CredentialsDecideWhoTheClientsActAsAndWhetherTheyMay()
		{
			var path = TempFile(".dfs");
			var anonymous = Open(path, null, null);
			await anonymous.DataServiceRest.CreateParts(new[] { Part(PartPath("p")) });
			anonymous.SecurityService.UpdateUsers(Users(new User { Name = "alice" }));

			// Once a user exists, the anonymous client is refused, even though it created both the
			// part and the user.
			await Assert.ThrowsAsync<UnauthorizedAccessException>(() => anonymous.DataServiceRest.GetParts());
			// A database built on a connection taken from the anonymous database is refused as
			// well.
			Assert.Throws<UnauthorizedAccessException>(() => new StaticQualityDatabase(anonymous.Connection.CreateConnection("static")).ConfigurationService.ReadUserSetting("theme"));
			var alice = Open(path, "Alice", "");
			Assert.Single(await alice.DataServiceRest.GetParts());
			alice.ConfigurationService.WriteUserSetting("theme", "dark");
			// Both the empty password and null pass for a user without one, and a setting written
			// as Alice is read back as alice in a later open.
			Assert.Equal("dark", Open(path, "alice", null).ConfigurationService.ReadUserSetting("theme"));
		}

		[Fact]
		public void AWrongPasswordIsRefused()
		{
			var path = Secured();
			Assert.Throws<UnauthorizedAccessException>(() => Open(path, "alice", "wrong").ConfigurationService.ReadUserSetting("theme"));
			// Once the password is set, the empty password no longer passes.
			Assert.Throws<UnauthorizedAccessException>(() => Open(path, "alice", "").ConfigurationService.ReadUserSetting("theme"));
		}

		[Fact]
		public void ADisabledUserIsRefused()
		{
			var path = Secured();
			var bob = Open(path, "bob", "").SecurityService;
			Assert.True(bob.GetUsers(new GetUsers()).Single(u => u.Name == "bob").Enabled);

			// BOB matches bob regardless of case, and the stored name stays bob, as the read below
			// shows.
			Open(path, "alice", "secret").SecurityService.UpdateUsers(Users(new User { Name = "BOB", Enabled = false }));
			// bob's client was opened before the change and is refused afterwards, so the check
			// runs per call, not only at open.
			Assert.Throws<UnauthorizedAccessException>(() => bob.GetUsers(new GetUsers()));
			Assert.False(Open(path, "alice", "secret").SecurityService.GetUsers(new GetUsers()).Single(u => u.Name == "bob").Enabled);
		}

		[Fact]
		public async Task ConfigurationServiceInitializesAndKeepsUserSettings()
		{
			var database = Static();
			var catalog = new Catalog { Uuid = Guid.NewGuid(), Name = "Shifts", ValidAttributes = new ushort[] { 2000 }, CatalogEntries = new[] { new CatalogEntry { Key = 1, Attributes = Attributes((2000, "early")) } } };
			var configuration = new Configuration
			{
				MeasurementAttributes = new AbstractAttributeDefinition[] { new CatalogAttributeDefinition { Key = 8, Description = "Shift", Catalog = catalog.Uuid } },
				CatalogAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition(2000, "Name", AttributeType.AlphaNumeric, 10) }
			};
			// Initialize writes the attribute definitions and the catalog with its entry in one
			// step.
			database.ConfigurationService.Initialize(configuration, new List<Catalog> { catalog });
			// Keys come back as measurement attribute 8 before catalog attribute 2000.
			Assert.Equal(new ushort[] { 8, 2000 }, (await database.DataServiceRest.GetConfiguration()).AllAttributes.Select(d => d.Key));
			Assert.Equal("early", Value((await database.DataServiceRest.GetCatalog(catalog.Uuid)).CatalogEntries.Single().Attributes, 2000));

			var settings = database.ConfigurationService;
			Assert.Null(settings.ReadUserSetting("layout"));
			settings.WriteUserSetting("layout", "grid");
			Assert.Equal("grid", settings.ReadUserSetting("layout"));
			// Writing null clears the setting, which then reads as null, like one never written.
			settings.WriteUserSetting("layout", null);
			Assert.Null(settings.ReadUserSetting("layout"));
		}

		[Fact]
		public async Task AdminServiceCountsWhatTheDatabaseHolds()
		{
			// The data client and the admin adapter share this one connection, so the counts see
			// what the client wrote.
			var connection = new QdbConnection().CreateConnection("admin");
			var client = new StaticQualityDatabase(connection).DataServiceRest;
			var part = Part(PartPath("p"));
			var characteristic = Characteristic(part, "c");
			await client.CreateParts(new[] { part });
			await client.CreateCharacteristics(new[] { characteristic });
			await client.CreateMeasurementValues(new[] { Values(part, characteristic, "1.5") });

			var usage = new AdminServiceAdapter(new StaticServiceConnectionFactory(null, connection)).GetUsageStatistics();
			// Values makes one measurement holding one value, and no users were added.
			Assert.Equal((1, 1, 1, 1, 0), (usage.PartCount, usage.CharacteristicCount, usage.MeasurementCount, usage.ValueCount, usage.UserCount));
		}
	}
}
