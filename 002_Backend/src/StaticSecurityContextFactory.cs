/*
 * Returns the same security context instance on every Create call, letting code that expects a
 * factory reuse an existing context.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;

public class StaticSecurityContextFactory : ISecurityContextFactory
{
    private readonly SecurityContext _SecurityContext;

    public StaticSecurityContextFactory(SecurityContext securityContext)
    {
        _SecurityContext = securityContext;
    }

    public SecurityContext Create()
    {
        return _SecurityContext;
    }
}
