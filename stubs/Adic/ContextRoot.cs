// Adic replacement: the context root that sets up the containers, and MonoBehaviour injection.
using System.Collections.Generic;
using Adic;
using Adic.Container;
using UnityEngine;

namespace Adic {

    /// <summary>
    /// Sets up its containers on Awake and initialises them; on destroy, disposes the containers
    /// that go with a scene load.
    /// </summary>
    public abstract class ContextRoot : MonoBehaviour, IContextRoot {

        public class InjectionContainerData {
            public IInjectionContainer container;
            public bool destroyOnLoad;

            public InjectionContainerData(IInjectionContainer container, bool destroyOnLoad) {
                this.container = container;
                this.destroyOnLoad = destroyOnLoad;
            }
        }

        /// <summary>
        /// The containers of every context root, searched by MonoBehaviour injection.
        /// </summary>
        public static List<InjectionContainerData> containersData { get; set; }

        private readonly List<IInjectionContainer> ownContainers = new List<IInjectionContainer>();

        public IInjectionContainer[] containers {
            get { return ownContainers.ToArray(); }
        }

        protected void Awake() {
            if (containersData == null) {
                containersData = new List<InjectionContainerData>();
            }
            SetupContainers();
            foreach (IInjectionContainer container in ownContainers) {
                container.Init();
            }
        }

        protected void Start() {
            Init();
        }

        protected void OnDestroy() {
            if (containersData == null) {
                return;
            }
            for (int i = containersData.Count - 1; i >= 0; i--) {
                InjectionContainerData data = containersData[i];
                if (data.destroyOnLoad) {
                    containersData.RemoveAt(i);
                    ownContainers.Remove(data.container);
                    data.container.Dispose();
                }
            }
        }

        public IInjectionContainer AddContainer<T>() where T : IInjectionContainer, new() {
            return AddContainer(new T(), true);
        }

        public IInjectionContainer AddContainer(IInjectionContainer container) {
            return AddContainer(container, true);
        }

        public IInjectionContainer AddContainer(IInjectionContainer container, bool destroyOnLoad) {
            ownContainers.Add(container);
            containersData.Add(new InjectionContainerData(container, destroyOnLoad));
            return container;
        }

        public abstract void SetupContainers();

        public abstract void Init();
    }
}

public static class MonoInjectionExtension {

    /// <summary>
    /// Injects the behaviour from every container, except one where it is itself a bound instance.
    /// </summary>
    public static void Inject(this MonoBehaviour script) {
        if (ContextRoot.containersData == null) {
            return;
        }
        foreach (ContextRoot.InjectionContainerData data in ContextRoot.containersData.ToArray()) {
            InjectionContainer container = data.container as InjectionContainer;
            if (container == null || !container.IsBound(script)) {
                data.container.Inject(script);
            }
        }
    }
}
