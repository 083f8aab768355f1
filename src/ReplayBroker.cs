/*
 * Message broker that replays the latest message of each type to new subscribers, using one
 * ReplaySubject of buffer size 1 per type. Publish and Receive both create the subject on first
 * use, under a lock, so a message sent before anyone subscribes is still delivered later. Dispose
 * clears everything; after it, Publish does nothing and Receive throws. Reset drops the subjects,
 * so subscribers from before it stay on the old subjects and miss later messages.
 */
using System;
using System.Collections.Generic;
using UniRx;

public class ReplayBroker : IDisposable, IMessageBroker {
    public static readonly IMessageBroker Default = new ReplayBroker();

    private bool isDisposed = false;
    private readonly Dictionary<Type, object> notifiers = new Dictionary<Type, object>();

    public void Publish<T>(T message) {
        object notifier;
        // Only the lookup is locked; OnNext runs after the lock is released, so subscriber code
        // does not run while the lock is held.
        lock (notifiers) {
            if (isDisposed) return;

            if (!notifiers.TryGetValue(typeof(T), out notifier)) {
                notifier = new UniRx.ReplaySubject<T>(1);
                notifiers.Add(typeof(T), notifier);
            }
        }

        ((UniRx.IObserver<T>)notifier).OnNext(message);
    }

    public UniRx.IObservable<T> Receive<T>() {
        object notifier;
        lock (notifiers) {
            if (isDisposed) throw new ObjectDisposedException("MessageBroker");

            if (!notifiers.TryGetValue(typeof(T), out notifier)) {
                notifier = new UniRx.ReplaySubject<T>(1);
                notifiers.Add(typeof(T), notifier);
            }
        }

        return ((ISubject<T>)notifier).AsObservable();
    }

    public void Dispose() {
        lock (notifiers) {
            if (!isDisposed) {
                isDisposed = true;
                notifiers.Clear();
            }
        }
    }

    public void Reset() {
        lock (notifiers) {
            if (!isDisposed) {
                notifiers.Clear();
            }
        }
    }
}
