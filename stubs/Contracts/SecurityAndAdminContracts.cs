// Stand-in for the SOAP message types of the security and admin services (QdbSecurityService, QdbAdminService).
using System;

namespace QdbSecurityService
{
	public class ServiceInformation
	{
		public string Version { get; set; }

		/// <summary>Whether sign-in is checked against the database's users and passwords.</summary>
		public bool SecurityEnabled { get; set; }
	}

	public class User
	{
		public string Name { get; set; }
		public bool Enabled { get; set; } = true;
	}

	/// <summary>Asks for all users.</summary>
	public class GetUsers { }

	/// <summary>Adds the users that are new (by name, without case) and updates the others.</summary>
	public class UpdateUsers
	{
		public User[] Users { get; set; }
	}

	/// <summary>An empty password means none.</summary>
	public class ChangeUserPassword
	{
		public string UserName { get; set; }
		public string NewPassword { get; set; }
	}

	/// <summary>A group of users that ACL entries grant permissions to.</summary>
	public class Authority
	{
		public string Name { get; set; }
		public string[] Users { get; set; } = new string[0];
	}

	/// <summary>Asks for all authorities.</summary>
	public class GetAuthorities { }

	/// <summary>Adds the authorities that are new (by name, without case) and replaces the others.</summary>
	public class UpdateAuthorities
	{
		public Authority[] Authorities { get; set; }
	}

	public class ChangeUserName
	{
		public string OldName { get; set; }
		public string NewName { get; set; }
	}

	public class ChangeAuthorityName
	{
		public string OldName { get; set; }
		public string NewName { get; set; }
	}

	[Flags]
	public enum Permissions { None = 0, Read = 1, Write = 2, Delete = 4 }

	public class AclEntry
	{
		public string Authority { get; set; }
		public Permissions Permissions { get; set; }
	}

	/// <summary>The access control list of a part.</summary>
	public class Acl
	{
		public Guid Part { get; set; }
		public AclEntry[] Entries { get; set; } = new AclEntry[0];
	}

	/// <summary>Asks for the ACLs of all parts that have one.</summary>
	public class GetAcls { }

	public class GetAcl
	{
		public Guid Part { get; set; }
	}

	public class CatalogueAcl
	{
		public Guid Catalogue { get; set; }
		public AclEntry[] Entries { get; set; } = new AclEntry[0];
	}

	/// <summary>Asks for the ACLs of all catalogues that have one.</summary>
	public class GetCatalogueAcls { }

	public class GetCatalogueAcl
	{
		public Guid Catalogue { get; set; }
	}

	/// <summary>The access control list of the database's configuration; there is one.</summary>
	public class ConfigurationAcl
	{
		public AclEntry[] Entries { get; set; } = new AclEntry[0];
	}

	/// <summary>Asks for the configuration ACL.</summary>
	public class GetConfigurationAcl { }

	/// <summary>Replaces the ACLs given; an ACL without entries is removed. No configuration ACL leaves it as it is.</summary>
	public class UpdateAclChanges
	{
		public Acl[] Acls { get; set; }
		public CatalogueAcl[] CatalogueAcls { get; set; }
		public ConfigurationAcl ConfigurationAcl { get; set; }
	}
}

namespace QdbAdminService
{
	/// <summary>What the database holds.</summary>
	public class UsageInformation
	{
		public DateTime Timestamp { get; set; }
		public int PartCount { get; set; }
		public int CharacteristicCount { get; set; }
		public int MeasurementCount { get; set; }
		public int ValueCount { get; set; }
		public int UserCount { get; set; }
	}
}
