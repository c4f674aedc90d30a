// Stand-in for the server's configuration, security and admin backends; their own issues make them work, until then they refuse plainly.
using System;
using System.Collections.Generic;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.RawData;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using DomainConfiguration = Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices
{
	internal static class NotYet
	{
		public static NotSupportedException Supported(string what) => new NotSupportedException(what + " is not supported by the in-memory stand-in yet.");
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.ConfigurationService
{
	public class ConfigurationService
	{
		public ConfigurationService(IQdbDataContextConnection connection, SecurityContext securityContext, ILog log, Timing timing, DataService.DataService dataService)
		{ }

		public void Initialize(DomainConfiguration configuration, IEnumerable<Domain.Data.Catalogs.Catalog> catalogs) => throw NotYet.Supported("Initializing a database");
		public string ReadUserSetting(string name) => throw NotYet.Supported("User settings");
		public void WriteUserSetting(string name, string value) => throw NotYet.Supported("User settings");
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.SecurityService
{
	using QdbSecurityService;

	public class SecurityService
	{
		public SecurityService(IQdbDataContextConnection connection, SecurityContext securityContext, ILog log, Timing timing, IAuditLog auditLog)
		{ }

		private static Exception Refused() => NotYet.Supported("The security service");
		public ServiceInformation ServiceInformation() => throw Refused();
		public User[] GetUsers() => throw Refused();
		public void UpdateUsers(UpdateUsers update) => throw Refused();
		public void ChangeUserPassword(ChangeUserPassword change) => throw Refused();
		public Authority[] GetAuthorities() => throw Refused();
		public void UpdateAuthorities(UpdateAuthorities update) => throw Refused();
		public void ChangeUserName(ChangeUserName change) => throw Refused();
		public void ChangeAuthorityName(ChangeAuthorityName change) => throw Refused();
		public Acl[] GetAcls() => throw Refused();
		public Acl GetAcl(GetAcl acl) => throw Refused();
		public CatalogueAcl[] GetCatalogueAcls() => throw Refused();
		public CatalogueAcl GetCatalogueAcl(GetCatalogueAcl acl) => throw Refused();
		public ConfigurationAcl GetConfigurationAcl(GetConfigurationAcl acl) => throw Refused();
		public void UpdateAcls(UpdateAclChanges update) => throw Refused();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.AdminService
{
	public class AdminService
	{
		public AdminService(IQdbDataContextConnection connection, SecurityContext securityContext, ILog log, Timing timing)
		{ }

		public QdbAdminService.UsageInformation GetUsageStatistics() => throw NotYet.Supported("Usage statistics");
	}
}
