using System;
using UnityEngine;
using Adic.Util;

namespace Adic.Commander.Behaviours {

    /// <summary>
    /// Command dispatch component.
    /// </summary>
    [AddComponentMenu("Adic/Commander/Command dispatch")]
    public class CommandDispatch : NamespaceCommandBehaviour {
        
        protected Type commandType;
        
        /// <summary>
        /// The type is resolved once from the two name fields. Editing them after Awake has no
        /// effect.
        /// </summary>
        protected void Awake() {

            commandType = TypeUtils.GetType(commandNamespace, commandName);
        }

        /// <summary>
        /// Dispatches the command.
        /// </summary>
        public void DispatchCommand() {

            CommanderUtils.DispatchCommand(commandType);
        }

        /// <summary>
        /// Dispatchs the command with the specified parameters.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public void DispatchCommand(params object[] parameters) {

            CommanderUtils.DispatchCommand(commandType, parameters);
        }
    }
}
