// Stand-in for the SOAP message types of the security and admin services (QdbSecurityService, QdbAdminService); the security issue fills them in.
namespace QdbSecurityService
{
	public class ServiceInformation { }
	public class User { }
	public class GetUsers { }
	public class UpdateUsers { }
	public class ChangeUserPassword { }
	public class Authority { }
	public class GetAuthorities { }
	public class UpdateAuthorities { }
	public class ChangeUserName { }
	public class ChangeAuthorityName { }
	public class Acl { }
	public class GetAcls { }
	public class GetAcl { }
	public class CatalogueAcl { }
	public class GetCatalogueAcls { }
	public class GetCatalogueAcl { }
	public class ConfigurationAcl { }
	public class GetConfigurationAcl { }
	public class UpdateAclChanges { }
}

namespace QdbAdminService
{
	public class UsageInformation { }
}
