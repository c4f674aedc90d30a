/*
 * Lets callers obtain a SecurityContext without knowing how it is built.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;

namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory
{
    public interface ISecurityContextFactory
    {
        SecurityContext Create();
    }
}
