/*
 * Extension methods that run binding-setup classes against an injection container, each returning
 * the container so calls can be chained. The type overloads resolve the setup object through the
 * container itself, so its own injections are filled. The namespace overloads find every
 * IBindingsSetup type in a namespace, resolve each one, and run them ordered by BindingPriority.
 */
using System;
using System.Linq;
using System.Reflection;
using Adic.Container;

namespace Adic {
    public static class BindingsSetupExtension {

        public static IInjectionContainer SetupBindings<T>(this IInjectionContainer container) 
            where T : IBindingsSetup, new() {
            
            container.SetupBindings(typeof(T));

            return container;
        }

        public static IInjectionContainer SetupBindings(this IInjectionContainer container, Type type) {

            object setupObj = container.Resolve(type);

            container.SetupBindings((IBindingsSetup) setupObj);

            return container;
        }

        public static IInjectionContainer SetupBindings(this IInjectionContainer container, IBindingsSetup setup) {

            setup.SetupBindings(container);

            return container;

        }

        public static IInjectionContainer SetupBindings(this IInjectionContainer container, string namespaceName) {

            // Child namespaces are included by default.
            container.SetupBindings(namespaceName, true);

            return container;
        }

        public static IInjectionContainer SetupBindings(this IInjectionContainer container, string namespaceName, bool includeChildren) {

            Type[] types = Util.TypeUtils.GetAssignableTypes(typeof(IBindingsSetup), namespaceName, includeChildren);

            PrioritizedBindingSetup[] setups = new PrioritizedBindingSetup[types.Length];

            for(int i = 0; i < types.Length; i++) {

                // All setups are resolved before any of them runs, so a setup's own injections
                // cannot use bindings that another setup in the same namespace will add.
                IBindingsSetup setup = (IBindingsSetup) container.Resolve(types[i]);

                // The priority is read from the setup's runtime type, including inherited
                // attributes. A class without the attribute gets 0, which is below the attribute's
                // default of 1.
                object[] attributes = setup.GetType().GetCustomAttributes(typeof(BindingPriority), true);

                if (attributes.Length > 0) {
                    BindingPriority priority = attributes[0] as BindingPriority;
                    setups[i] = new PrioritizedBindingSetup { setup = setup, priority = priority.priority };
                } else {
                    setups[i] = new PrioritizedBindingSetup { setup = setup, priority = 0 };
                }
            }

            // Higher priorities run first: priorities 5, 0 and 1 run in the order 5, 1, 0. LINQ
            // orderby is stable, so equal priorities keep the order returned by
            // GetAssignableTypes.
            setups = (from setup in setups orderby setup.priority descending select setup).ToArray();

            for(int i = 0; i < setups.Length; i++) {

                setups[i].setup.SetupBindings(container);
            }

            return container;
        }

        class PrioritizedBindingSetup {
            public IBindingsSetup setup;
            public int priority;
        }
    }
}
