/*
 * Adds an IServiceCollection extension that creates a ServiceDiscoveryConfig subtype and lets it
 * register its services, then its hosted services.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Eltavo.Ioc.SourceGeneratorHelper.Extents
{
    public static class ServiceCollectionExtent
    {
        public static IServiceCollection DiscoverServices<T>(this IServiceCollection serviceCollection) where T : ServiceDiscoveryConfig, new()
        {
            var serviceDiscoveryConfig = new T();
            serviceDiscoveryConfig.RegisterServices(serviceCollection);
            serviceDiscoveryConfig.RegisterHostedServices(serviceCollection);
            // Returns the same collection so further registrations can be chained.
            return serviceCollection;
        }

    }
}
