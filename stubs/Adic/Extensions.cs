// Adic replacement: the EventCaller and UnityBinding container extensions.
using System;
using System.Collections.Generic;
using Adic.Binding;
using Adic.Container;
using Adic.Injection;
using UnityEngine;

namespace Adic {

    /// <summary>
    /// Calls Update on every IUpdatable the container binds or makes through a binding, once an
    /// engine frame, and disposes what it made through a binding when the container is disposed.
    /// </summary>
    public class EventCallerContainerExtension : IContainerExtension {

        private readonly List<IUpdatable> updatables = new List<IUpdatable>();
        private readonly List<IDisposable> disposables = new List<IDisposable>();
        private GameObject caller;

        public void OnRegister(IInjectionContainer container) {
            InjectionContainer binder = (InjectionContainer) container;
            binder.bindingAdded += OnBindingAdded;
            binder.bindingResolved += OnBindingResolved;

            caller = new GameObject("EventCaller");
            caller.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(caller);
            caller.AddComponent<EventCallerBehaviour>().extension = this;
        }

        public void Init(IInjectionContainer container) {
        }

        public void OnUnregister(IInjectionContainer container) {
            InjectionContainer binder = (InjectionContainer) container;
            binder.bindingAdded -= OnBindingAdded;
            binder.bindingResolved -= OnBindingResolved;

            updatables.Clear();
            UnityEngine.Object.Destroy(caller);
            foreach (IDisposable disposable in disposables) {
                disposable.Dispose();
            }
            disposables.Clear();
        }

        private void OnBindingAdded(IBinder source, ref BindingInfo binding) {
            if (binding.value is IUpdatable) {
                updatables.Add((IUpdatable) binding.value);
            }
        }

        private void OnBindingResolved(BindingInfo binding, object instance) {
            if (instance is Command) {
                return;
            }
            if (instance is IUpdatable) {
                updatables.Add((IUpdatable) instance);
            }
            if (instance is IDisposable) {
                disposables.Add((IDisposable) instance);
            }
        }

        /// <summary>
        /// Only Update is forwarded in this stub; Adic's event caller also forwards late and fixed
        /// updates and application focus, pause and quit.
        /// </summary>
        internal void Update() {
            foreach (IUpdatable updatable in updatables.ToArray()) {
                updatable.Update();
            }
        }
    }

    internal class EventCallerBehaviour : MonoBehaviour {

        internal EventCallerContainerExtension extension;

        private void Update() {
            if (extension != null) {
                extension.Update();
            }
        }
    }

    /// <summary>
    /// Enables ToPrefab bindings.
    /// </summary>
    public class UnityBindingContainerExtension : IContainerExtension {
        /// <summary>
        /// Empty in this stub, where ToPrefab works through its factory alone; Adic's extension
        /// hooks the container to resolve its Unity bindings.
        /// </summary>
        public void OnRegister(IInjectionContainer container) {}
        public void Init(IInjectionContainer container) {}
        public void OnUnregister(IInjectionContainer container) {}
    }

    public static class UnityBindingExtension {

        /// <summary>
        /// Loads the prefab now; each resolve instantiates it and returns the bound component,
        /// added when the prefab lacks it.
        /// </summary>
        public static IBindingConditionFactory ToPrefab(this IBindingFactory bindingFactory, string path) {
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab == null) {
                throw new InvalidOperationException("Prefab not found in Resources: " + path);
            }
            return ((BindingFactory) bindingFactory).ToFactory(new PrefabFactory(prefab));
        }

        private class PrefabFactory : IFactory {

            private readonly GameObject prefab;

            public PrefabFactory(GameObject prefab) {
                this.prefab = prefab;
            }

            public object Create(InjectionContext context) {
                GameObject instance = (GameObject) UnityEngine.Object.Instantiate(prefab);
                Component component = instance.GetComponent(context.memberType);
                return component != null ? component : instance.AddComponent(context.memberType);
            }
        }
    }
}
