/*
 * Checks two Adic behaviours. The first binds a singleton SetupLog, runs every bindings setup
 * found in the AdicTestSetups namespace, and reads back the order in which they logged their
 * names. The second builds a TestRoot whose container registers the AdicTestCommands commands and
 * a singleton Journal. It sends a command through a CommandDispatch on another object, then
 * destroys the root and checks that the Journal was disposed and the static container list
 * emptied.
 */
using System;
using System.Collections.Generic;
using Adic;
using Adic.Commander.Behaviours;
using Adic.Container;
using UnityEngine;
using Xunit;

namespace AdicTestSetups
{
    public class SetupLog
    {
        public readonly List<string> names = new List<string>();
    }

    public abstract class LoggedSetup : IBindingsSetup
    {
        /// <summary>
        /// Injected by the container that runs the setups, so SetupLog must be bound before
        /// SetupBindings is called.
        /// </summary>
        [Inject] protected SetupLog log;

        /// <summary>
        /// GetType gives the concrete class, so a subclass logs its own name and not its base's.
        /// </summary>
        public void SetupBindings(IInjectionContainer container) { log.names.Add(GetType().Name); }
    }

    // Declared in this order on purpose: discovery order is declaration order.
    public class ZeroA : LoggedSetup { }
    [BindingPriority(5)] public class High : LoggedSetup { }
    public class ZeroB : LoggedSetup { }
    /// <summary>
    /// The expected order puts it right after High, so it runs at the priority it inherits from
    /// High.
    /// </summary>
    public class HighChild : High { }
    [BindingPriority] public class Default : LoggedSetup { }
}

namespace AdicTestCommands
{
    public class Journal : IDisposable
    {
        public readonly List<object> received = new List<object>();
        public bool disposed;

        public void Dispose() { disposed = true; }
    }

    public class RecordCommand : Adic.Command
    {
        [Inject] private Journal journal;

        public override void Execute(params object[] parameters) { journal.received.AddRange(parameters); }
    }

    public class TestRoot : ContextRoot
    {
        public override void SetupContainers()
        {
            AddContainer<InjectionContainer>()
                .RegisterExtension<CommanderContainerExtension>()
                .RegisterCommands("AdicTestCommands")
                .Bind<Journal>().ToSingleton();
        }

        public override void Init() { }
    }
}

[Collection("Engine")]
public class AdicTests
{
    [Fact]
    public void NamespaceSetupsRunHighestPriorityFirstKeepingDiscoveryOrderOnTies()
    {
        IInjectionContainer container = new InjectionContainer();
        container.Bind<AdicTestSetups.SetupLog>().ToSingleton();

        container.SetupBindings("AdicTestSetups");

        Assert.Equal(new[] { "High", "HighChild", "Default", "ZeroA", "ZeroB" },
            container.Resolve<AdicTestSetups.SetupLog>().names);
    }

    [Fact]
    public void CommandDispatchReachesTheRootsCommandAndDestroyingTheRootDisposesItsSingletons()
    {
        // Clears the engine and the static container list so no root from an earlier test is
        // counted by the final Assert.Empty.
        EngineLoop.Reset();
        ContextRoot.containersData = null;
        var root = new GameObject("root").AddComponent<AdicTestCommands.TestRoot>();
        var journal = root.containers[0].Resolve<AdicTestCommands.Journal>();

        var button = new GameObject("button");
        // Kept inactive while its fields are set, so the component is not set up before it knows
        // its command.
        button.SetActive(false);
        var dispatch = button.AddComponent<CommandDispatch>();
        dispatch.commandNamespace = "AdicTestCommands";
        dispatch.commandName = "RecordCommand";
        button.SetActive(true);
        dispatch.DispatchCommand("coins", 3);

        Assert.Equal(new object[] { "coins", 3 }, journal.received);

        UnityEngine.Object.DestroyImmediate(root.gameObject);
        Assert.True(journal.disposed);
        Assert.Empty(ContextRoot.containersData);
    }
}
