/*
 * Creates a ServiceConnection by name; SecurityServiceAdapter passes this factory to its base
 * class.
 */
using JetBrains.Annotations;

namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory
{
    public interface IServiceConnectionFactory
    {
        ServiceConnection Create([NotNull] string connectionName);
    }
}
