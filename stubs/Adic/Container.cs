// Adic replacement: the [Inject] attribute and the injection container.
using System;
using System.Collections.Generic;
using System.Reflection;
using Adic.Binding;
using Adic.Container;
using Adic.Injection;

namespace Adic {

    /// <summary>
    /// Marks a field to fill, or a parameterless method to call once the fields are filled.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class Inject : Attribute {

        public readonly object identifier;

        public Inject() {}
        public Inject(object identifier) {
            this.identifier = identifier;
        }
    }

    /// <summary>
    /// Container holding the bindings. Type singletons and bound instances are injected at bind time.
    /// </summary>
    public class InjectionContainer : IInjectionContainer, IBinder {

        private readonly Dictionary<Type, List<BindingInfo>> bindings = new Dictionary<Type, List<BindingInfo>>();
        private readonly List<IContainerExtension> extensions = new List<IContainerExtension>();

        public event BindingAddedHandler bindingAdded;

        /// <summary>
        /// Raised with each object made through a transient or factory binding.
        /// </summary>
        internal event Action<BindingInfo, object> bindingResolved;

        public InjectionContainer() {
            Bind<IInjectionContainer>().To<IInjectionContainer>(this);
        }

        public IBindingFactory Bind<T>() {
            return Bind(typeof(T));
        }

        public IBindingFactory Bind(Type type) {
            return new BindingFactory(type, this);
        }

        public IInjectionContainer RegisterExtension<T>() where T : IContainerExtension, new() {
            T extension = new T();
            extensions.Add(extension);
            extension.OnRegister(this);
            return this;
        }

        public bool ContainsBindingFor<T>() {
            List<BindingInfo> list;
            return bindings.TryGetValue(typeof(T), out list) && list.Count > 0;
        }

        public void Unbind<T>() {
            bindings.Remove(typeof(T));
        }

        public T Resolve<T>() {
            return (T) Resolve(typeof(T));
        }

        public object Resolve(Type type) {
            return Resolve(type, null);
        }

        /// <summary>
        /// A request with an identifier matches only bindings with that identifier, and the reverse.
        /// An array request gets every matching binding of its element type. An unbound class is
        /// made on each request; an unbound interface, or a request with an identifier, gets null.
        /// </summary>
        internal object Resolve(Type type, object identifier) {
            if (type.IsArray) {
                Type elementType = type.GetElementType();
                List<BindingInfo> matches = Matching(elementType, identifier);
                Array array = Array.CreateInstance(elementType, matches.Count);
                for (int i = 0; i < matches.Count; i++) {
                    array.SetValue(Instance(matches[i]), i);
                }
                return array;
            }

            List<BindingInfo> found = Matching(type, identifier);
            if (found.Count > 0) {
                return Instance(found[0]);
            }
            if (identifier != null || !CanCreate(type)) {
                return null;
            }
            return Inject(Activator.CreateInstance(type, true));
        }

        /// <summary>
        /// Fills the null [Inject] fields, then calls the [Inject] methods. A destroyed engine object
        /// counts as null.
        /// </summary>
        public object Inject(object instance) {
            if (instance == null) {
                return null;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            List<Type> hierarchy = new List<Type>();
            for (Type t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType) {
                hierarchy.Insert(0, t);
            }

            foreach (Type t in hierarchy) {
                foreach (FieldInfo field in t.GetFields(flags)) {
                    Inject attribute = InjectAttribute(field);
                    if (attribute == null) {
                        continue;
                    }
                    object current = field.GetValue(instance);
                    if (current == null || current.Equals(null)) {
                        object value = Resolve(field.FieldType, attribute.identifier);
                        if (value != null) {
                            field.SetValue(instance, value);
                        }
                    }
                }
            }

            List<MethodInfo> called = new List<MethodInfo>();
            foreach (Type t in hierarchy) {
                foreach (MethodInfo method in t.GetMethods(flags)) {
                    MethodInfo definition = method.GetBaseDefinition();
                    if (InjectAttribute(method) != null && method.GetParameters().Length == 0 && !called.Contains(definition)) {
                        called.Add(definition);
                        method.Invoke(instance, null);
                    }
                }
            }
            return instance;
        }

        public void Init() {
            foreach (IContainerExtension extension in extensions.ToArray()) {
                extension.Init(this);
            }
        }

        /// <summary>
        /// Unregisters the extensions, then disposes the singletons this container made.
        /// </summary>
        public void Dispose() {
            foreach (IContainerExtension extension in extensions.ToArray()) {
                extension.OnUnregister(this);
            }
            extensions.Clear();

            List<object> disposed = new List<object>();
            foreach (List<BindingInfo> list in bindings.Values) {
                foreach (BindingInfo binding in list) {
                    if (binding.made && binding.value is IDisposable && !disposed.Contains(binding.value)) {
                        disposed.Add(binding.value);
                        ((IDisposable) binding.value).Dispose();
                    }
                }
            }
            bindings.Clear();
        }

        /// <summary>
        /// True when the object is the value of one of the bindings.
        /// </summary>
        internal bool IsBound(object instance) {
            foreach (List<BindingInfo> list in bindings.Values) {
                foreach (BindingInfo binding in list) {
                    if (ReferenceEquals(binding.value, instance)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the binding. A singleton bound to a type is made and injected now; a bound instance
        /// is injected now.
        /// </summary>
        internal void AddBinding(BindingInfo binding) {
            List<BindingInfo> list;
            if (!bindings.TryGetValue(binding.type, out list)) {
                bindings[binding.type] = list = new List<BindingInfo>();
            }
            list.Add(binding);

            if (binding.instanceType == BindingInstance.Singleton) {
                Type type = binding.value as Type;
                if (type != null) {
                    binding.value = Activator.CreateInstance(type, true);
                    binding.made = true;
                }
                if (binding.value != this) {
                    Inject(binding.value);
                }
            }

            if (bindingAdded != null) {
                bindingAdded(this, ref binding);
            }
        }

        private List<BindingInfo> Matching(Type type, object identifier) {
            List<BindingInfo> matches = new List<BindingInfo>();
            List<BindingInfo> list;
            if (bindings.TryGetValue(type, out list)) {
                foreach (BindingInfo binding in list) {
                    if (Equals(binding.identifier, identifier)) {
                        matches.Add(binding);
                    }
                }
            }
            return matches;
        }

        private object Instance(BindingInfo binding) {
            object instance;
            switch (binding.instanceType) {
                case BindingInstance.Singleton:
                    return binding.value;
                case BindingInstance.Factory:
                    instance = ((IFactory) binding.value).Create(new InjectionContext { memberType = binding.type, identifier = binding.identifier });
                    break;
                default:
                    instance = Activator.CreateInstance((Type) binding.value, true);
                    break;
            }
            Inject(instance);
            if (bindingResolved != null) {
                bindingResolved(binding, instance);
            }
            return instance;
        }

        /// <summary>
        /// Engine objects are never made with new: unbound, they resolve to null.
        /// </summary>
        private static bool CanCreate(Type type) {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                && !typeof(UnityEngine.Object).IsAssignableFrom(type)
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        private static Inject InjectAttribute(MemberInfo member) {
            object[] attributes = member.GetCustomAttributes(typeof(Inject), true);
            return attributes.Length > 0 ? (Inject) attributes[0] : null;
        }
    }
}

namespace Adic.Container {

    public interface IInjectionContainer : IBindingCreator, IDisposable {
        IInjectionContainer RegisterExtension<T>() where T : IContainerExtension, new();
        bool ContainsBindingFor<T>();
        void Unbind<T>();
        T Resolve<T>();
        object Resolve(Type type);
        object Inject(object instance);
        void Init();
    }

    /// <summary>
    /// Extends a container: registered, initialised with it, and unregistered when it is disposed.
    /// </summary>
    public interface IContainerExtension {
        void OnRegister(IInjectionContainer container);
        void Init(IInjectionContainer container);
        void OnUnregister(IInjectionContainer container);
    }
}

namespace Adic.Injection {

    /// <summary>
    /// What is being resolved, handed to a factory.
    /// </summary>
    public class InjectionContext {
        public Type memberType;
        public object identifier;
    }
}
