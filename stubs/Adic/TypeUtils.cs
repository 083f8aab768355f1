// Adic replacement: type look-ups over the game's own assemblies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Adic.Util {

    public static class TypeUtils {

        private static readonly string[] SkippedAssemblies = { "Unity", "System", "Mono", "mscorlib", "Boo", "xunit", "Microsoft." };

        /// <summary>
        /// The type with that namespace and name, or null.
        /// </summary>
        public static Type GetType(string namespaceName, string typeName) {
            string fullName = string.IsNullOrEmpty(namespaceName) ? typeName : namespaceName + "." + typeName;
            foreach (Assembly assembly in GameAssemblies()) {
                Type type = assembly.GetType(fullName);
                if (type != null) {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// The concrete classes assignable to the type in the namespace, or also in its children, in
        /// discovery order.
        /// </summary>
        public static Type[] GetAssignableTypes(Type type, string namespaceName, bool includeChildren) {
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in GameAssemblies()) {
                foreach (Type candidate in assembly.GetTypes()) {
                    string ns = candidate.Namespace ?? "";
                    bool inNamespace = ns == namespaceName || (includeChildren && ns.StartsWith(namespaceName + "."));
                    if (inNamespace && candidate.IsClass && !candidate.IsAbstract && type.IsAssignableFrom(candidate)) {
                        types.Add(candidate);
                    }
                }
            }
            return types.ToArray();
        }

        private static IEnumerable<Assembly> GameAssemblies() {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                string name = assembly.GetName().Name;
                bool skipped = false;
                foreach (string prefix in SkippedAssemblies) {
                    skipped |= name.StartsWith(prefix);
                }
                if (!skipped) {
                    yield return assembly;
                }
            }
        }
    }
}
