// Stands in for the DryIoc package: the resolve and registration helpers that the parts call on
// IResolver, IRegistrator and IContainer (extension methods, and the static Resolver.Resolve).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DryIoc
{
    public static class Resolver
    {
        public static TService Resolve<TService>(this IResolver resolver, IfUnresolved ifUnresolved = IfUnresolved.Throw) =>
            Resolve<TService>(resolver, null, ifUnresolved);

        public static TService Resolve<TService>(this IResolver resolver, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw) =>
            resolver.Resolve(typeof(TService), serviceKey, ifUnresolved) is TService service ? service : default;

        public static object Resolve(this IResolver resolver, Type serviceType, IfUnresolved ifUnresolved = IfUnresolved.Throw) =>
            resolver.Resolve(serviceType, null, ifUnresolved);

        /// <summary>
        /// All registrations of TService in registration order; a required service type, where
        /// given, is the one registered.
        /// </summary>
        public static IEnumerable<TService> ResolveMany<TService>(this IResolver resolver, Type requiredServiceType = null) =>
            resolver.ResolveMany(requiredServiceType ?? typeof(TService)).Cast<TService>().ToList();
    }

    public static class Registrator
    {
        public static void Register(this IRegistrator registrator, Type serviceType, Type implementationType,
            IReuse reuse = null, Made made = null, Setup setup = null,
            IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null) =>
            registrator.Register(ReflectionFactory.Of(implementationType, reuse, made, setup), serviceType, serviceKey, ifAlreadyRegistered, false);

        public static void RegisterInstance(this IRegistrator registrator, Type serviceType, object instance,
            IfAlreadyRegistered? ifAlreadyRegistered = null, Setup setup = null, object serviceKey = null) =>
            registrator.Register(new InstanceFactory(instance), serviceType, serviceKey, ifAlreadyRegistered, false);

        public static void RegisterInstance<TService>(this IRegistrator registrator, TService instance,
            IfAlreadyRegistered? ifAlreadyRegistered = null, Setup setup = null, object serviceKey = null) =>
            registrator.Register(new InstanceFactory(instance), typeof(TService), serviceKey, ifAlreadyRegistered, false);

        public static void Unregister<TService>(this IRegistrator registrator, object serviceKey = null) =>
            registrator.Unregister(typeof(TService), serviceKey);

        public static bool IsRegistered<TService>(this IRegistrator registrator, object serviceKey = null) =>
            registrator.IsRegistered(typeof(TService), serviceKey);

        /// <summary>
        /// This container compiles and caches no resolutions, so there is nothing to clear; an
        /// unregistered service's singleton is already forgotten by Unregister.
        /// </summary>
        public static void ClearCache<TService>(this IContainer container, object serviceKey = null)
        {
        }
    }
}
