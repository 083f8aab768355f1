using UnityEngine;

namespace Adic.Commander.Behaviours {

    /// <summary>
    /// Namespace command behaviour.
    /// </summary>
    [AddComponentMenu("")]
    public abstract class NamespaceCommandBehaviour : MonoBehaviour {

        /// <summary>
        /// The command namespace.
        /// </summary>
        public string commandNamespace;

        /// <summary>
        /// The name of the command.
        /// </summary>
        public string commandName;

    }
}
