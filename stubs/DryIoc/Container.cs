// Stands in for the DryIoc package (DryIoc.dll, the IoC container), which no registry here serves.
// A small working container with the members the parts call: transient by default,
// Reuse.Singleton (one instance per container), keyed registrations, ResolveMany in registration
// order, Unregister, IsRegistered, IfUnresolved, and constructor injection through the
// implementation's single public constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace DryIoc
{
    /// <summary>What a resolve does when the service can't be had.</summary>
    public enum IfUnresolved
    {
        Throw,
        ReturnDefault
    }

    /// <summary>
    /// What a registration does when the service is already registered: AppendNotKeyed adds another
    /// default (unkeyed) registration, and refuses a second registration under the same key.
    /// </summary>
    public enum IfAlreadyRegistered
    {
        AppendNotKeyed
    }

    /// <summary>Thrown when a service can't be registered or resolved.</summary>
    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message) : base(message)
        {
        }
    }

    /// <summary>The container's rules. Interpretation changes nothing here: nothing is compiled.</summary>
    public sealed class Rules
    {
        public static readonly Rules Default = new Rules(false);

        private Rules(bool useInterpretation)
        {
            UseInterpretation = useInterpretation;
        }

        public bool UseInterpretation { get; }

        public Rules WithUseInterpretation() => new Rules(true);
    }

    public interface IResolver
    {
        object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved);

        /// <summary>Every registration of the service, keyed ones included, in registration order.</summary>
        IEnumerable<object> ResolveMany(Type serviceType);
    }

    public interface IRegistrator
    {
        void Register(Factory factory, Type serviceType, object serviceKey, IfAlreadyRegistered? ifAlreadyRegistered, bool isStaticallyChecked);

        /// <summary>With no key, every registration of the service goes.</summary>
        void Unregister(Type serviceType, object serviceKey);

        /// <summary>With no key, any registration of the service counts.</summary>
        bool IsRegistered(Type serviceType, object serviceKey);
    }

    public interface IContainer : IRegistrator, IResolver
    {
    }

    public class Container : IContainer
    {
        private sealed class Registration
        {
            public Registration(Type serviceType, object serviceKey, Factory factory)
            {
                ServiceType = serviceType;
                ServiceKey = serviceKey;
                Factory = factory;
            }

            public Type ServiceType { get; }
            public object ServiceKey { get; }
            public Factory Factory { get; }
        }

        // One lock guards the registrations, the singletons and the chain being built; it is
        // re-entrant, so a constructor may resolve from the same container.
        private readonly object _lock = new object();
        private readonly List<Registration> _registrations = new List<Registration>();
        private readonly Dictionary<Factory, object> _singletons = new Dictionary<Factory, object>();
        private readonly HashSet<Factory> _building = new HashSet<Factory>();

        public Container() : this(null)
        {
        }

        public Container(Func<Rules, Rules> configure)
        {
            Rules = configure == null ? Rules.Default : configure(Rules.Default);
        }

        public Rules Rules { get; }

        // Resolve, ResolveMany and IsRegistered are instance methods too, so that a caller holding
        // a Container needs no using of this namespace.
        public TService Resolve<TService>(IfUnresolved ifUnresolved = IfUnresolved.Throw) =>
            Resolver.Resolve<TService>(this, ifUnresolved);

        public TService Resolve<TService>(object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw) =>
            Resolver.Resolve<TService>(this, serviceKey, ifUnresolved);

        public object Resolve(Type serviceType, IfUnresolved ifUnresolved = IfUnresolved.Throw) =>
            Resolve(serviceType, null, ifUnresolved);

        public IEnumerable<TService> ResolveMany<TService>(Type requiredServiceType = null) =>
            Resolver.ResolveMany<TService>(this, requiredServiceType);

        public bool IsRegistered<TService>(object serviceKey = null) => IsRegistered(typeof(TService), serviceKey);

        public object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved)
        {
            if (serviceType == null) throw new ArgumentNullException(nameof(serviceType));
            lock (_lock)
            {
                try
                {
                    return GetOrCreate(FindSingle(serviceType, serviceKey));
                }
                catch (ContainerException) when (ifUnresolved == IfUnresolved.ReturnDefault)
                {
                    return null;
                }
            }
        }

        public IEnumerable<object> ResolveMany(Type serviceType)
        {
            lock (_lock)
            {
                return _registrations.Where(r => r.ServiceType == serviceType).ToList()
                    .Select(r => GetOrCreate(r.Factory)).ToList();
            }
        }

        public void Register(Factory factory, Type serviceType, object serviceKey, IfAlreadyRegistered? ifAlreadyRegistered, bool isStaticallyChecked)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (serviceType == null) throw new ArgumentNullException(nameof(serviceType));
            var implementationType = factory.ImplementationType;
            if (!isStaticallyChecked && implementationType != null && !serviceType.IsAssignableFrom(implementationType))
                throw new ContainerException($"{implementationType} can't be registered as {serviceType}: it doesn't implement it.");
            lock (_lock)
            {
                if (serviceKey != null && _registrations.Any(r => r.ServiceType == serviceType && Equals(r.ServiceKey, serviceKey)))
                    throw new ContainerException($"{serviceType} is already registered with the key {serviceKey}.");
                _registrations.Add(new Registration(serviceType, serviceKey, factory));
            }
        }

        public void Unregister(Type serviceType, object serviceKey)
        {
            lock (_lock)
            {
                foreach (var registration in _registrations.Where(r => Matches(r, serviceType, serviceKey)).ToList())
                {
                    _registrations.Remove(registration);
                    _singletons.Remove(registration.Factory);
                }
            }
        }

        public bool IsRegistered(Type serviceType, object serviceKey)
        {
            lock (_lock)
            {
                return _registrations.Any(r => Matches(r, serviceType, serviceKey));
            }
        }

        private static bool Matches(Registration registration, Type serviceType, object serviceKey) =>
            registration.ServiceType == serviceType && (serviceKey == null || Equals(registration.ServiceKey, serviceKey));

        private Factory FindSingle(Type serviceType, object serviceKey)
        {
            var found = _registrations.Where(r => r.ServiceType == serviceType && Equals(r.ServiceKey, serviceKey)).ToList();
            if (found.Count == 0)
                throw new ContainerException(serviceKey == null
                    ? $"Unable to resolve {serviceType}: it is not registered."
                    : $"Unable to resolve {serviceType} with the key {serviceKey}: it is not registered.");
            if (found.Count > 1)
                throw new ContainerException($"Expecting a single default registration of {serviceType}, but found {found.Count}.");
            return found[0].Factory;
        }

        private object GetOrCreate(Factory factory)
        {
            if (factory.Reuse == Reuse.Singleton && _singletons.TryGetValue(factory, out var singleton))
                return singleton;
            if (!_building.Add(factory))
                throw new ContainerException($"Recursive dependency while creating {factory.ImplementationType}.");
            try
            {
                var instance = factory.CreateInstance(this);
                if (factory.Reuse == Reuse.Singleton)
                    _singletons[factory] = instance;
                return instance;
            }
            finally
            {
                _building.Remove(factory);
            }
        }

        /// <summary>A constructor parameter: its registered service, else its default value.</summary>
        internal object ResolveParameter(ParameterInfo parameter, Type implementationType)
        {
            if (!_registrations.Any(r => r.ServiceType == parameter.ParameterType && r.ServiceKey == null) && parameter.HasDefaultValue)
                return parameter.DefaultValue;
            try
            {
                return GetOrCreate(FindSingle(parameter.ParameterType, null));
            }
            catch (ContainerException ex)
            {
                throw new ContainerException($"Unable to resolve parameter {parameter.Name} of {implementationType}: {ex.Message}");
            }
        }

        internal static object Invoke(ConstructorInfo constructor, object[] arguments)
        {
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
