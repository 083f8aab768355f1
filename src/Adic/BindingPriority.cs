using System;

namespace Adic {
    /// <summary>
    /// This attribute is used to define a priority on setting up the bindings found in a namespace.
    /// The higher the value of the priority, the sooner the bindings will be set up.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class BindingPriority : Attribute {

        /// <summary>
        /// Setups without this attribute get priority 0, so the default of 1 runs ahead of them.
        /// </summary>
        public int priority;

        public BindingPriority() : this(1) {}
        public BindingPriority(int priority) {
            this.priority = priority;
        }
    }
}
