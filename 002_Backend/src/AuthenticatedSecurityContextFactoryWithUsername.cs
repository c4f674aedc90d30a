/*
 * Adapts a factory that needs a user name to the parameterless ISecurityContextFactory by fixing
 * one user name at construction.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;

namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;

public class AuthenticatedSecurityContextFactoryWithUsername : ISecurityContextFactory
{
    private readonly IAuthenticatedSecurityContextFactory _AuthenticatedSecurityContextFactory;
    private readonly string _UserName;


    public AuthenticatedSecurityContextFactoryWithUsername(IAuthenticatedSecurityContextFactory authenticatedSecurityContextFactory, string userName)
    {
        _AuthenticatedSecurityContextFactory = authenticatedSecurityContextFactory;
        _UserName = userName;
    }


    /// <summary>
    /// Each call asks the wrapped factory anew with the stored name, so contexts are not cached
    /// here.
    /// </summary>
    public SecurityContext Create()
    {
        return _AuthenticatedSecurityContextFactory.Create(_UserName);
    }
}
