// Adic replacement: the binding records and the fluent Bind<T>().To...() API.
using System;
using System.Collections.Generic;
using Adic.Util;

namespace Adic.Binding {

    /// <summary>
    /// One binding: the bound type, its value (a type, an instance or an IFactory) and its identifier.
    /// </summary>
    public class BindingInfo {
        public Type type;
        public object value;
        public BindingInstance instanceType;
        public object identifier;

        /// <summary>
        /// True when the container made the singleton, so disposing the container disposes it.
        /// </summary>
        internal bool made;
    }

    public interface IBinder {}

    public interface IBindingFactory {
        IBindingConditionFactory ToSelf();
        IBindingConditionFactory ToSingleton();
        IBindingConditionFactory ToSingleton<T>();
        IBindingConditionFactory To<T>();
        IBindingConditionFactory To<T>(T instance);
        IBindingConditionFactory ToNamespace(string namespaceName);
        IBindingConditionFactory ToNamespaceSingleton(string namespaceName, bool includeChildren);
    }

    /// <summary>
    /// Returned by every terminal call: names the bindings just made, or starts the next one.
    /// </summary>
    public interface IBindingConditionFactory : IBindingCreator {
        IBindingConditionFactory As(object identifier);
    }

    internal class BindingFactory : IBindingFactory, IBindingConditionFactory {

        private readonly InjectionContainer container;
        private readonly List<BindingInfo> added = new List<BindingInfo>();

        public Type bindingType { get; private set; }

        public BindingFactory(Type bindingType, InjectionContainer container) {
            this.bindingType = bindingType;
            this.container = container;
        }

        public IBindingConditionFactory ToSelf() {
            return Add(bindingType, BindingInstance.Transient);
        }

        public IBindingConditionFactory ToSingleton() {
            return Add(bindingType, BindingInstance.Singleton);
        }

        public IBindingConditionFactory ToSingleton<T>() {
            return Add(typeof(T), BindingInstance.Singleton);
        }

        public IBindingConditionFactory To<T>() {
            return Add(typeof(T), BindingInstance.Transient);
        }

        public IBindingConditionFactory To<T>(T instance) {
            return Add(instance, BindingInstance.Singleton);
        }

        /// <summary>
        /// Binds every class assignable to the type in exactly that namespace, each made on every resolve.
        /// </summary>
        public IBindingConditionFactory ToNamespace(string namespaceName) {
            foreach (Type type in TypeUtils.GetAssignableTypes(bindingType, namespaceName, false)) {
                Add(type, BindingInstance.Transient);
            }
            return this;
        }

        public IBindingConditionFactory ToNamespaceSingleton(string namespaceName, bool includeChildren) {
            foreach (Type type in TypeUtils.GetAssignableTypes(bindingType, namespaceName, includeChildren)) {
                Add(type, BindingInstance.Singleton);
            }
            return this;
        }

        internal IBindingConditionFactory ToFactory(IFactory factory) {
            return Add(factory, BindingInstance.Factory);
        }

        public IBindingConditionFactory As(object identifier) {
            foreach (BindingInfo binding in added) {
                binding.identifier = identifier;
            }
            return this;
        }

        public IBindingFactory Bind<T>() {
            return container.Bind<T>();
        }

        public IBindingFactory Bind(Type type) {
            return container.Bind(type);
        }

        private IBindingConditionFactory Add(object value, BindingInstance instanceType) {
            BindingInfo binding = new BindingInfo { type = bindingType, value = value, instanceType = instanceType };
            added.Add(binding);
            container.AddBinding(binding);
            return this;
        }
    }
}
