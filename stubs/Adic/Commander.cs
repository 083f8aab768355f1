// Adic replacement: commands, the command dispatcher and the Commander container extension.
using System;
using System.Collections.Generic;
using Adic.Container;
using Adic.Util;

namespace Adic {

    /// <summary>
    /// A command, kept as one injected instance per container and run by the dispatcher.
    /// </summary>
    public abstract class Command {

        public ICommandDispatcher dispatcher { get; set; }

        /// <summary>
        /// True from Retain until Release: the dispatcher leaves the command running after Execute.
        /// </summary>
        internal bool retained { get; private set; }

        public abstract void Execute(params object[] parameters);

        public void Retain() {
            retained = true;
        }

        public void Release() {
            retained = false;
        }
    }

    public interface ICommandDispatcher {
        void Dispatch<T>(params object[] parameters) where T : Command;
        void Dispatch(Type type, params object[] parameters);
    }

    internal class CommandDispatcher : ICommandDispatcher {

        private readonly IInjectionContainer container;
        private readonly Dictionary<Type, Command> commands = new Dictionary<Type, Command>();

        public CommandDispatcher(IInjectionContainer container) {
            this.container = container;
        }

        public void Dispatch<T>(params object[] parameters) where T : Command {
            Dispatch(typeof(T), parameters);
        }

        /// <summary>
        /// Runs the registered command, then releases it unless it retained itself.
        /// </summary>
        public void Dispatch(Type type, params object[] parameters) {
            Command command;
            if (!commands.TryGetValue(type, out command)) {
                throw new InvalidOperationException("Command not registered: " + type);
            }
            if (command == null) {
                command = commands[type] = (Command) container.Resolve(type);
            }
            command.dispatcher = this;
            command.Execute(parameters);
            if (!command.retained) {
                command.Release();
            }
        }

        internal void Register(Type type) {
            if (!commands.ContainsKey(type)) {
                commands.Add(type, null);
            }
        }

        /// <summary>
        /// Makes one injected instance of each registered command.
        /// </summary>
        internal void Pool() {
            foreach (Type type in new List<Type>(commands.Keys)) {
                if (commands[type] == null) {
                    commands[type] = (Command) container.Resolve(type);
                }
            }
        }
    }

    /// <summary>
    /// Binds the command dispatcher, and makes the registered commands when the container initialises.
    /// </summary>
    public class CommanderContainerExtension : IContainerExtension {

        public void OnRegister(IInjectionContainer container) {
            container.Bind<ICommandDispatcher>().To<ICommandDispatcher>(new CommandDispatcher(container));
        }

        public void Init(IInjectionContainer container) {
            ((CommandDispatcher) container.Resolve<ICommandDispatcher>()).Pool();
        }

        public void OnUnregister(IInjectionContainer container) {
        }
    }

    public static class CommanderExtension {

        /// <summary>
        /// Registers every command class in the namespace and its children with the container's dispatcher.
        /// </summary>
        public static IInjectionContainer RegisterCommands(this IInjectionContainer container, string namespaceName) {
            CommandDispatcher dispatcher = (CommandDispatcher) container.Resolve<ICommandDispatcher>();
            foreach (Type type in TypeUtils.GetAssignableTypes(typeof(Command), namespaceName, true)) {
                dispatcher.Register(type);
            }
            return container;
        }
    }
}

namespace Adic.Commander {

    public static class CommanderUtils {

        /// <summary>
        /// Dispatches the command through the first container that has a command dispatcher.
        /// </summary>
        public static void DispatchCommand(Type type, params object[] parameters) {
            foreach (ContextRoot.InjectionContainerData data in ContextRoot.containersData) {
                if (data.container.ContainsBindingFor<ICommandDispatcher>()) {
                    data.container.Resolve<ICommandDispatcher>().Dispatch(type, parameters);
                    return;
                }
            }
            throw new InvalidOperationException("No command dispatcher for " + type);
        }
    }
}
