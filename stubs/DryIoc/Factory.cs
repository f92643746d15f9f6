// Stands in for the DryIoc package: factories, reuse and the registration options named in the
// parts' signatures (Made, Made.TypedMade<T>, Setup), which no caller fills.
using System;
using System.Linq;

namespace DryIoc
{
    public interface IReuse
    {
    }

    public static class Reuse
    {
        /// <summary>One instance per container. A registration without a reuse is transient.</summary>
        public static readonly IReuse Singleton = new SingletonReuse();

        private sealed class SingletonReuse : IReuse
        {
            public override string ToString() => "Singleton";
        }
    }

    /// <summary>How a service is made. No caller gives one, so it holds nothing.</summary>
    public class Made
    {
        internal Made()
        {
        }

        public sealed class TypedMade<TService> : Made
        {
            internal TypedMade()
            {
            }
        }
    }

    /// <summary>Further settings of a registration. No caller gives one, so it holds nothing.</summary>
    public class Setup
    {
        internal Setup()
        {
        }
    }

    /// <summary>Makes the instances of one registration.</summary>
    public abstract class Factory
    {
        internal Factory(IReuse reuse)
        {
            Reuse = reuse;
        }

        public abstract Type ImplementationType { get; }

        public IReuse Reuse { get; }

        internal abstract object CreateInstance(Container container);
    }

    /// <summary>Makes an instance through the implementation's single public constructor.</summary>
    public sealed class ReflectionFactory : Factory
    {
        private readonly Type _implementationType;

        private ReflectionFactory(Type implementationType, IReuse reuse) : base(reuse)
        {
            _implementationType = implementationType;
        }

        public override Type ImplementationType => _implementationType;

        public static ReflectionFactory Of(Type implementationType = null, IReuse reuse = null, Made made = null, Setup setup = null) =>
            new ReflectionFactory(implementationType, reuse);

        internal override object CreateInstance(Container container)
        {
            if (_implementationType == null)
                throw new ContainerException("The registration has no implementation type to create.");
            if (_implementationType.IsAbstract)
                throw new ContainerException($"{_implementationType} is abstract and can't be created.");
            var constructors = _implementationType.GetConstructors();
            if (constructors.Length != 1)
                throw new ContainerException($"Expecting a single public constructor in {_implementationType}, but found {constructors.Length}.");
            var arguments = constructors[0].GetParameters()
                .Select(p => container.ResolveParameter(p, _implementationType)).ToArray();
            return Container.Invoke(constructors[0], arguments);
        }
    }

    /// <summary>Hands out the one instance it was given.</summary>
    internal sealed class InstanceFactory : Factory
    {
        private readonly object _instance;

        public InstanceFactory(object instance) : base(null)
        {
            _instance = instance;
        }

        public override Type ImplementationType => _instance?.GetType();

        internal override object CreateInstance(Container container) => _instance;
    }
}
