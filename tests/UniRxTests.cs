/*
 * Checks UniRx extensions the game relies on: the replay broker, TakeUntil with a predicate,
 * RetryWithBackoff and the HoldController's hold and release tracking. The class belongs to the
 * Engine collection, so xUnit never runs it in parallel with other classes in that collection.
 * That matters because these tests share ReplayBroker.Default, MessageBroker.Default and the
 * EngineLoop.
 */
using System.Collections.Generic;
using AdComm;
using UniRx;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class UniRxTests
{
    class Ping
    {
        public int N;
    }

    [Fact]
    public void ReplayBrokerGivesLateSubscriberTheLastMessageUntilReset()
    {
        var broker = ReplayBroker.Default;
        broker.Publish(new Ping { N = 1 });
        broker.Publish(new Ping { N = 2 });

        var seen = new List<int>();
        // Subscribing and disposing at once proves that a late subscriber gets the last message,
        // 2, synchronously on subscription, and does not get the earlier 1.
        broker.Receive<Ping>().Subscribe(p => seen.Add(p.N)).Dispose();
        Assert.Equal(new[] { 2 }, seen);

        ((ReplayBroker)broker).Reset();
        seen.Clear();
        // After Reset, a new subscriber receives nothing, so the replayed message is gone.
        broker.Receive<Ping>().Subscribe(p => seen.Add(p.N)).Dispose();
        Assert.Empty(seen);
    }

    [Fact]
    public void TakeUntilAPredicatePassesOnTheSourcesCompletionAndError()
    {
        var completing = new Subject<int>();
        var completed = false;
        // The predicate never passes, since 1 is not over 5, so the completion can only come from
        // the source's own OnCompleted.
        completing.TakeUntil(x => x > 5).Subscribe(_ => { }, () => completed = true);
        completing.OnNext(1);
        completing.OnCompleted();
        Assert.True(completed);

        var failing = new Subject<int>();
        System.Exception error = null;
        // The same setup with an error shows that TakeUntil passes the source's exception through
        // unchanged.
        failing.TakeUntil(x => x > 5).Subscribe(_ => { }, e => error = e);
        failing.OnError(new System.InvalidOperationException());
        Assert.IsType<System.InvalidOperationException>(error);
    }

    [Fact]
    public void RetryWithBackoffStartsEachSubscriberWithoutDelay()
    {
        EngineLoop.Reset();
        // Return emits at once. Both subscribers see 1 with no frames pumped, so neither
        // subscription waits before its first attempt.
        var retrying = Observable.Return(1).RetryWithBackoff(3);
        var seen = new List<int>();
        retrying.Subscribe(seen.Add);
        retrying.Subscribe(seen.Add);
        Assert.Equal(new[] { 1, 1 }, seen);
    }

    [Fact]
    public void HoldControllerReportsOnlyOnceEveryHeldKeyIsReleased()
    {
        EngineLoop.Reset();
        using (var holds = new HoldController())
        {
            string summary = null;
            holds.MonitorHolds().Subscribe(s => summary = s);
            MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent("login", HoldController.HoldReleaseEvent.Type.Hold));
            MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent("import", HoldController.HoldReleaseEvent.Type.Hold));

            // Half a second passes the built-in minimum pause; one key is still held after that.
            for (var i = 0; i < 30; i++) EngineLoop.Frame();
            MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent("login", HoldController.HoldReleaseEvent.Type.Release));
            for (var i = 0; i < 3; i++) EngineLoop.Frame();
            // With import still held, no summary is produced, even though the minimum pause has
            // passed.
            Assert.Null(summary);

            MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent("import", HoldController.HoldReleaseEvent.Type.Release));
            EngineLoop.Frame();
            // Releasing the last key produces one summary that names the held key and the minimum
            // pause.
            Assert.Contains("[import]", summary);
            Assert.Contains("[minimum-pause]", summary);
        }
    }
}
