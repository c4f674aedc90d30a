/*
 * Exposes the security operations by forwarding every ISecurityService call to a SecurityService
 * created for that call alone. Each method hands the inherited Execute a lambda and its own method
 * name. Execute supplies the lambda with a connection, a security value and a timing value. The
 * lambda pairs these with the adapter's Log and AuditLog to build the SecurityService and invoke
 * the method of the same name. Query methods pass the service's result back through Execute, while
 * update methods return nothing. The adapter declares no fields of its own.
 */
using JetBrains.Annotations;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.SecurityService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;

namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter
{
    /// <summary>
    /// Each interface member maps onto the SecurityService method with the same name, so a new
    /// operation needs a matching wrapper written in the same pattern.
    /// </summary>
    public class SecurityServiceAdapter : ServiceAdapter, ISecurityService
    {
        /// <summary>
        /// Only forwards the factory to ServiceAdapter; the JetBrains attributes are
        /// static-analysis hints and add no runtime null check.
        /// </summary>
        public SecurityServiceAdapter([NotNull][ItemNotNull] IServiceConnectionFactory serviceConnectionFactory) : base(serviceConnectionFactory)
        {
        }

        public QdbSecurityService.ServiceInformation ServiceInformation()
        {
            // nameof yields the literal "ServiceInformation", so renaming the method also changes
            // the name Execute receives.
            return Execute((connection, security, timing) => new SecurityService(connection, security, Log, timing, AuditLog).ServiceInformation(), nameof(ServiceInformation));
        }

        public QdbSecurityService.User[] GetUsers(QdbSecurityService.GetUsers users)
        {
            return Execute((connection, security, timing) => new SecurityService(connection, security, Log, timing, AuditLog).GetUsers(), nameof(GetUsers));
        }

        public void UpdateUsers(QdbSecurityService.UpdateUsers update)
        {
            // The braces make a statement lambda with no result, matching the void return of
            // UpdateUsers; the update request is passed on unchanged.
            Execute((connection, security, timing) => { new SecurityService(connection, security, Log, timing, AuditLog).UpdateUsers(update); }, nameof(UpdateUsers));
        }

        public void ChangeUserPassword(QdbSecurityService.ChangeUserPassword change)
        {
            Execute((connection, security, timing) => { new SecurityService(connection, security, Log, timing, AuditLog).ChangeUserPassword(change); }, nameof(ChangeUserPassword));
        }

        public QdbSecurityService.Authority[] GetAuthorities(QdbSecurityService.GetAuthorities authorities)
        {
            return Execute((connection, security, timing) => new SecurityService(connection, security, Log, timing, AuditLog).GetAuthorities(), nameof(GetAuthorities));
        }

        public void UpdateAuthorities(QdbSecurityService.UpdateAuthorities update)
        {
            Execute((connection, security, timing) => { new SecurityService(connection, security, Log, timing, AuditLog).UpdateAuthorities(update); }, nameof(UpdateAuthorities));
        }

        public void ChangeUserName(QdbSecurityService.ChangeUserName change)
        {
            Execute((connection, security, timing) => { new SecurityService(connection, security, Log, timing, AuditLog).ChangeUserName(change); }, nameof(ChangeUserName));
        }

        public void ChangeAuthorityName(QdbSecurityService.ChangeAuthorityName change)
        {
            Execute((connection, security, timing) => { new SecurityService(connection, security, Log, timing, AuditLog).ChangeAuthorityName(change); }, nameof(ChangeAuthorityName));
        }

        public QdbSecurityService.Acl[] GetAcls(QdbSecurityService.GetAcls acls)
        {
            return Execute((connection, security, timing) => new SecurityService(connection, security, Log, timing, AuditLog).GetAcls(), nameof(GetAcls));
        }

        public QdbSecurityService.Acl GetAcl(QdbSecurityService.GetAcl acl)
        {
            // The acl request object is captured by the lambda and passed straight to
            // SecurityService.GetAcl.
            return Execute((connection, security, timing) => new SecurityService(connection, security, Log, timing, AuditLog).GetAcl(acl), nameof(GetAcl));
        }

        public QdbSecurityService.CatalogueAcl[] GetCatalogueAcls(QdbSecurityService.GetCatalogueAcls acls)
        {
            return Execute((connection, security, timing) => new SecurityService(connection, security, Log, timing, AuditLog).GetCatalogueAcls(), nameof(GetCatalogueAcls));
        }

        public QdbSecurityService.CatalogueAcl GetCatalogueAcl(QdbSecurityService.GetCatalogueAcl acl)
        {
            // Same delegation as the single-line wrappers, only split across lines; the captured
            // acl request reaches SecurityService.GetCatalogueAcl.
            return Execute(
                (connection, security, timing) => new SecurityService(connection, security, Log, timing, AuditLog).GetCatalogueAcl(acl),
                nameof(GetCatalogueAcl)
            );
        }

        public QdbSecurityService.ConfigurationAcl GetConfigurationAcl(QdbSecurityService.GetConfigurationAcl acl)
        {
            return Execute(
                (connection, security, timing) => new SecurityService(connection, security, Log, timing, AuditLog).GetConfigurationAcl(null),
                nameof(GetConfigurationAcl)
            );
        }

        public void UpdateAcls(QdbSecurityService.UpdateAclChanges update)
        {
            // This wrapper does not inspect the update object; it goes as is to
            // SecurityService.UpdateAcls inside Execute.
            Execute((connection, security, timing) => { new SecurityService(connection, security, Log, timing, AuditLog).UpdateAcls(update); }, nameof(UpdateAcls));
        }
    }
}
