// Stand-in for Zenject (dependency injection): the installer asset and the binding chain the combat scene
// installer uses; NonLazy builds the one instance through its constructor from the arguments and the bindings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    public abstract class ScriptableObjectInstaller : ScriptableObject
    {
        protected DiContainer Container { get; private set; }

        public abstract void InstallBindings();

        internal void SetContainer(DiContainer p_container) => Container = p_container;
    }

    public class DiContainer
    {
        private readonly Dictionary<Type, object> _bindings = new();

        public void BindInstance<T>(T p_instance) => _bindings[typeof(T)] = p_instance;

        public void Install(ScriptableObjectInstaller p_installer)
        {
            p_installer.SetContainer(this);
            p_installer.InstallBindings();
        }

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>() => new(this);

        internal void BindSingle(Type p_contract, Type p_concrete, object[] p_arguments)
        {
            var constructor = p_concrete.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length).First();
            var values = constructor.GetParameters().Select(p => Resolve(p.ParameterType, p_arguments)).ToArray();
            _bindings[p_contract] = constructor.Invoke(values);
        }

        private object Resolve(Type p_type, object[] p_arguments)
        {
            var argument = p_arguments.FirstOrDefault(p_type.IsInstanceOfType);
            if (argument != null) return argument;
            if (_bindings.TryGetValue(p_type, out var bound)) return bound;
            throw new InvalidOperationException($"Zenject: unable to resolve {p_type.Name}");
        }
    }

    public class ConcreteIdBinderGeneric<TContract>
    {
        private readonly DiContainer _container;

        internal ConcreteIdBinderGeneric(DiContainer p_container) => _container = p_container;

        public FromBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TContract =>
            new(_container, typeof(TContract));
    }

    public class FromBinderGeneric<TContract>
    {
        private readonly DiContainer _container;
        private readonly Type _contract;

        internal FromBinderGeneric(DiContainer p_container, Type p_contract)
        {
            _container = p_container;
            _contract = p_contract;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder AsSingle() => new(_container, _contract, typeof(TContract));
    }

    public class ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        private readonly DiContainer _container;
        private readonly Type _contract;
        private readonly Type _concrete;

        internal ScopeConcreteIdArgConditionCopyNonLazyBinder(DiContainer p_container, Type p_contract, Type p_concrete)
        {
            _container = p_container;
            _contract = p_contract;
            _concrete = p_concrete;
        }

        public ConditionCopyNonLazyBinder WithArguments(params object[] p_arguments) =>
            new(() => _container.BindSingle(_contract, _concrete, p_arguments));
    }

    public class ConditionCopyNonLazyBinder
    {
        private readonly Action _build;

        internal ConditionCopyNonLazyBinder(Action p_build) => _build = p_build;

        /// <summary>
        /// NonLazy builds the instance at once, so anything its constructor needs must already be
        /// bound or passed as an argument. Zenject instead creates non-lazy singletons after every
        /// installer has run. A binding chain that never reaches NonLazy binds nothing here, while
        /// Zenject would still create it lazily on first resolve.
        /// </summary>
        public void NonLazy() => _build();
    }
}
