// Stand-in for the server's security context and the authentication settings it is built from.
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.Security
{
	public enum SecurityState
	{
		Unauthenticated,
		Authenticated,
		Administrator
	}

	public enum SecurityMode
	{
		Database,
		Disabled
	}

	public enum StaticAdminOverride
	{
		False,
		True
	}

	public interface ISecurityContext
	{
		SecurityState SecurityState { get; }

		string UserName { get; }
	}

	/// <summary>The security information of the database, as the server caches it.</summary>
	public partial class SecuritySnapshot
	{ }

	public static partial class CacheHandler
	{
		public static SecuritySnapshot GetSecuritySnapshot(IQdbDataContextConnection connection)
		{
			return connection.Database.Component(() => new SecuritySnapshot());
		}
	}

	public partial class SecurityContext : ISecurityContext
	{
		public SecurityContext(DatabaseAuthenticationSettings authenticationSettings, DatabaseSettings databaseSettings, SecuritySnapshot snapshot, IAuthenticator authenticator, StaticAdminOverride adminOverride)
		{
			Authenticator = authenticator ?? throw new ArgumentNullException(nameof(authenticator));
			AdminOverride = adminOverride;
		}

		public IAuthenticator Authenticator { get; }

		public StaticAdminOverride AdminOverride { get; }

		public string UserName => Authenticator.UserName ?? "";

		/// <summary>Refuses the call when the authenticator does not accept the credentials for the database.</summary>
		public void Authenticate(IQdbDataContextConnection connection)
		{
			if (!Authenticator.Authenticate(connection))
				throw new UnauthorizedAccessException(ResourceHelper.Format<SecurityContext>("InvalidUserNamePassword"));
		}

		public SecurityState SecurityState => AdminOverride == StaticAdminOverride.True
			? SecurityState.Administrator
			: string.IsNullOrEmpty(UserName) ? SecurityState.Unauthenticated : SecurityState.Authenticated;
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication
{
	public interface IAuthenticator
	{
		string UserName { get; }

		/// <summary>Whether the credentials hold for the database.</summary>
		bool Authenticate(IQdbDataContextConnection connection);
	}

	public interface IAuthenticationSettings
	{
		SecurityMode SecurityMode { get; }

		SecurityState SecurityState { get; }
	}

	public class DatabaseAuthenticationSettings : IAuthenticationSettings
	{
		public DatabaseAuthenticationSettings(DatabaseSettings databaseSettings)
		{
			DatabaseSettings = databaseSettings;
		}

		public DatabaseSettings DatabaseSettings { get; }

		public SecurityMode SecurityMode => DatabaseSettings.SecurityMode;

		public SecurityState SecurityState => SecurityState.Authenticated;
	}
}
