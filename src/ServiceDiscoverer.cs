/*
 * Collects, by reflection over the given assemblies, pairs of service type and implementing class,
 * one list per lifetime, for later use by code holding a ServiceDiscoverer. Each Discover call
 * appends the matches of one search, so repeated calls keep duplicates in call order. Hosted
 * services keep only the implementing class, in a set where repeats collapse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Eltavo.Ioc.SourceGeneratorHelper
{
    public class ServiceDiscoverer
    {
        protected readonly List<KeyValuePair<Type, Type>> _foundSingletonServices = new();
        protected readonly List<KeyValuePair<Type, Type>> _foundScopedServices = new();
        protected readonly List<KeyValuePair<Type, Type>> _foundTransientServices = new();
        protected readonly HashSet<Type> _hostedServices = new();
        protected readonly Dictionary<Type, List<Type>> _multiServiceTypes = new();

        public void DiscoverSingletonServices(Type serviceType, params Assembly[] assemblies) => _foundSingletonServices.AddRange(Find(serviceType, assemblies));
        public void DiscoverScopedServices(Type serviceType, params Assembly[] assemblies) => _foundScopedServices.AddRange(Find(serviceType, assemblies));
        public void DiscoverTransientServices(Type serviceType, params Assembly[] assemblies) => _foundTransientServices.AddRange(Find(serviceType, assemblies));
        public void DiscoverHostedServices(Type serviceType, params Assembly[] assemblies) => _hostedServices.UnionWith(Find(serviceType, assemblies).Select(s => s.Value));

        /// <summary>
        /// Pairs each matched service type (a closed form where serviceType is an open generic) with the class implementing it.
        /// </summary>
        private static IEnumerable<KeyValuePair<Type, Type>> Find(Type serviceType, Assembly[] assemblies)
        {
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
            {
                if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters)
                    continue;

                // The walk starts at the class itself, so a class used as the service type matches
                // its own class and any subclass. GetInterfaces includes inherited interfaces, so
                // Counter yields the pair (ICounter, Counter) through CounterBase.
                for (var baseType = type; baseType != null; baseType = baseType.BaseType)
                    if (Matches(baseType, serviceType))
                        yield return new KeyValuePair<Type, Type>(baseType, type);

                foreach (var interfaceType in type.GetInterfaces().Where(i => Matches(i, serviceType)))
                    yield return new KeyValuePair<Type, Type>(interfaceType, type);
            }
        }

        /// <summary>
        /// For an open definition such as IRepository&lt;&gt;, every closed form matches:
        /// NumberAndTextRepository gives two pairs, IRepository&lt;int&gt; and
        /// IRepository&lt;string&gt;. A non-generic service type matches only itself.
        /// </summary>
        private static bool Matches(Type type, Type serviceType) =>
            type == serviceType || (serviceType.IsGenericTypeDefinition && type.IsGenericType && type.GetGenericTypeDefinition() == serviceType);
    }
}
