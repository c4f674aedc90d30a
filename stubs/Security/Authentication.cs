// Stand-in for the server's user look-up, credentials and authenticated security contexts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.Security
{
	public partial class SecuritySnapshot
	{
		/// <summary>The users of the database.</summary>
		public List<SecurityUser> Users { get; } = new List<SecurityUser>();
	}

	public class SecurityUser
	{
		public string Name { get; set; }
		public bool Enabled { get; set; } = true;
	}

	public interface IAuthenticatedSecurityContextFactory
	{
		SecurityContext Create(string userName);
	}

	public class CachingSecuritySnapshotFactory
	{
		private readonly IQdbDataContextConnection _Connection;

		public CachingSecuritySnapshotFactory(IQdbDataContextConnection connection)
		{
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public SecuritySnapshot Create() => CacheHandler.GetSecuritySnapshot(_Connection);
	}

	/// <summary>Security contexts for a user the caller has authenticated already.</summary>
	public class AuthenticatedSecurityContextFactory : IAuthenticatedSecurityContextFactory
	{
		private readonly CachingSecuritySnapshotFactory _SnapshotFactory;
		private readonly DatabaseAuthenticationSettings _AuthenticationSettings;
		private readonly DatabaseSettings _DatabaseSettings;
		private readonly StaticAdminOverride _AdminOverride;

		public AuthenticatedSecurityContextFactory(CachingSecuritySnapshotFactory snapshotFactory, DatabaseAuthenticationSettings authenticationSettings, DatabaseSettings databaseSettings, StaticAdminOverride adminOverride)
		{
			_SnapshotFactory = snapshotFactory;
			_AuthenticationSettings = authenticationSettings;
			_DatabaseSettings = databaseSettings;
			_AdminOverride = adminOverride;
		}

		public SecurityContext Create(string userName) => new SecurityContext(_AuthenticationSettings, _DatabaseSettings, _SnapshotFactory.Create(), new AuthenticatedUser(userName), _AdminOverride);

		private sealed class AuthenticatedUser : IAuthenticator
		{
			public AuthenticatedUser(string userName)
			{
				UserName = userName;
			}

			public string UserName { get; }

			public bool Authenticate(IQdbDataContextConnection connection) => true;
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication
{
	public interface ICredentials
	{
		NetworkCredential GetCredential();
	}

	public class StaticCredentials : ICredentials
	{
		private readonly NetworkCredential _Credential;

		public StaticCredentials(NetworkCredential credential)
		{
			_Credential = credential;
		}

		public NetworkCredential GetCredential() => _Credential;
	}

	public interface IUserLookupService
	{
		SecurityUser GetUserForName(string userName);
	}

	/// <summary>Finds users in the security snapshot, by name without case.</summary>
	public class CachedUserLookupService : IUserLookupService
	{
		private readonly SecuritySnapshot _Snapshot;

		public CachedUserLookupService(SecuritySnapshot snapshot)
		{
			_Snapshot = snapshot;
		}

		public SecurityUser GetUserForName(string userName) => _Snapshot?.Users.FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
	}
}
