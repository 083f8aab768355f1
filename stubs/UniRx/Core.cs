// UniRx replacement: core types (observer contracts, Unit, Tuple, Pair, Notification), disposables, subjects and the message broker.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    public interface IObserver<T>
    {
        void OnCompleted();
        void OnError(Exception error);
        void OnNext(T value);
    }

    public interface IObservable<T>
    {
        IDisposable Subscribe(IObserver<T> observer);
    }

    public interface ISubject<T> : IObserver<T>, IObservable<T> { }

    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) { return true; }
        public override bool Equals(object obj) { return obj is Unit; }
        public override int GetHashCode() { return 0; }
    }

    [Serializable]
    public struct Tuple<T1, T2> : IEquatable<Tuple<T1, T2>>
    {
        readonly T1 item1;
        readonly T2 item2;

        public Tuple(T1 item1, T2 item2) { this.item1 = item1; this.item2 = item2; }

        public T1 Item1 { get { return item1; } }
        public T2 Item2 { get { return item2; } }

        public bool Equals(Tuple<T1, T2> other)
        {
            return EqualityComparer<T1>.Default.Equals(item1, other.item1) && EqualityComparer<T2>.Default.Equals(item2, other.item2);
        }
        public override bool Equals(object obj) { return obj is Tuple<T1, T2> && Equals((Tuple<T1, T2>)obj); }
        public override int GetHashCode()
        {
            return EqualityComparer<T1>.Default.GetHashCode(item1) * 31 + EqualityComparer<T2>.Default.GetHashCode(item2);
        }
    }

    public static class Tuple
    {
        public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2) { return new Tuple<T1, T2>(item1, item2); }
    }

    /// <summary>Two consecutive values of a sequence, as Pairwise emits them.</summary>
    [Serializable]
    public struct Pair<T>
    {
        readonly T previous;
        readonly T current;

        public Pair(T previous, T current) { this.previous = previous; this.current = current; }

        public T Previous { get { return previous; } }
        public T Current { get { return current; } }
    }

    /// <summary>One materialized event of a sequence: a value, an error or the completion.</summary>
    public sealed class Notification<T>
    {
        /// <summary>
        /// Only Accept reads these fields. Unlike UniRx's Notification, this class has no public
        /// Kind, Value or Exception members, and there is no CreateOnCompleted factory, so a
        /// notification can only be replayed through Dematerialize.
        /// </summary>
        readonly int kind; // 0 OnNext, 1 OnError, 2 OnCompleted
        readonly T value;
        readonly Exception exception;

        internal Notification(int kind, T value, Exception exception) { this.kind = kind; this.value = value; this.exception = exception; }

        internal void Accept(IObserver<T> observer)
        {
            if (kind == 0) observer.OnNext(value);
            else if (kind == 1) observer.OnError(exception);
            else observer.OnCompleted();
        }
    }

    public static class Notification
    {
        public static Notification<T> CreateOnNext<T>(T value) { return new Notification<T>(0, value, null); }
        public static Notification<T> CreateOnError<T>(Exception error) { return new Notification<T>(1, default(T), error); }
    }

    // ---------------------------------------------------------------- observers

    /// <summary>An observer made of delegates; it ignores everything after its first OnError or OnCompleted.</summary>
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> onNext;
        readonly Action<Exception> onError;
        readonly Action onCompleted;
        bool stopped;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value) { if (!stopped) onNext(value); }
        public void OnError(Exception error) { if (stopped) return; stopped = true; onError(error); }
        public void OnCompleted() { if (stopped) return; stopped = true; onCompleted(); }
    }

    /// <summary>
    /// The observer handed to a Create function: it passes events on until the first OnError or
    /// OnCompleted or the subscriber's Dispose, then drops the upstream subscription.
    /// </summary>
    internal sealed class Sink<T> : IObserver<T>, IDisposable
    {
        readonly IObserver<T> downstream;
        readonly SingleAssignment upstream = new SingleAssignment();
        bool stopped;

        public Sink(IObserver<T> downstream) { this.downstream = downstream; }

        public void SetUpstream(IDisposable d) { upstream.Disposable = d; }

        public void OnNext(T value) { if (!stopped) downstream.OnNext(value); }
        public void OnError(Exception error)
        {
            if (stopped) return;
            stopped = true;
            try { downstream.OnError(error); }
            finally { upstream.Dispose(); }
        }
        public void OnCompleted()
        {
            if (stopped) return;
            stopped = true;
            try { downstream.OnCompleted(); }
            finally { upstream.Dispose(); }
        }
        public void Dispose() { stopped = true; upstream.Dispose(); }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var sink = new Sink<T>(observer);
            sink.SetUpstream(subscribe(sink));
            return sink;
        }
    }

    /// <summary>The observers of a subject; a subscription disposed during a notification is skipped.</summary>
    internal sealed class ObserverList<T>
    {
        sealed class Entry : IDisposable
        {
            public IObserver<T> Observer;
            public ObserverList<T> Owner;
            public void Dispose() { if (Owner != null) { Owner.entries.Remove(this); Owner = null; } }
        }

        readonly List<Entry> entries = new List<Entry>();

        public IDisposable Add(IObserver<T> observer)
        {
            var e = new Entry { Observer = observer, Owner = this };
            entries.Add(e);
            return e;
        }

        public void OnNext(T value)
        {
            if (entries.Count == 0) return;
            foreach (var e in entries.ToArray()) if (e.Owner != null) e.Observer.OnNext(value);
        }

        public void OnError(Exception error) { foreach (var e in Detach()) e.Observer.OnError(error); }
        public void OnCompleted() { foreach (var e in Detach()) e.Observer.OnCompleted(); }

        Entry[] Detach()
        {
            var all = entries.ToArray();
            entries.Clear();
            foreach (var e in all) e.Owner = null;
            return all;
        }
    }

    // ---------------------------------------------------------------- disposables

    public static class Disposable
    {
        public static readonly IDisposable Empty = new AnonymousDisposable(null);
        public static IDisposable Create(Action disposeAction) { return new AnonymousDisposable(disposeAction); }

        sealed class AnonymousDisposable : IDisposable
        {
            Action action;
            public AnonymousDisposable(Action action) { this.action = action; }
            public void Dispose()
            {
                var a = action;
                action = null;
                if (a != null) a();
            }
        }
    }

    /// <summary>Holds one disposable; one set after Dispose is disposed at once.</summary>
    internal sealed class SingleAssignment : IDisposable
    {
        IDisposable current;
        bool disposed;

        public IDisposable Disposable
        {
            // A second value replaces the first without disposing it and without throwing, whereas
            // UniRx's SingleAssignmentDisposable throws InvalidOperationException when its
            // Disposable is set twice.
            set
            {
                if (disposed) { if (value != null) value.Dispose(); }
                else current = value;
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            var c = current;
            current = null;
            if (c != null) c.Dispose();
        }
    }

    /// <summary>Holds the latest disposable, disposing the one it replaces.</summary>
    internal sealed class SerialDisposable : IDisposable
    {
        IDisposable current;
        bool disposed;

        public IDisposable Disposable
        {
            set
            {
                if (disposed) { if (value != null) value.Dispose(); return; }
                var old = current;
                current = value;
                if (old != null) old.Dispose();
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            var c = current;
            current = null;
            if (c != null) c.Dispose();
        }
    }

    /// <summary>A group of disposables disposed together. Clear disposes the members and keeps the group usable; after Dispose, an added member is disposed at once.</summary>
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        readonly List<IDisposable> items = new List<IDisposable>();
        bool isDisposed;

        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }

        public void Add(IDisposable item)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (isDisposed) item.Dispose();
            else items.Add(item);
        }

        public bool Remove(IDisposable item)
        {
            if (!items.Remove(item)) return false;
            item.Dispose();
            return true;
        }

        public void Clear()
        {
            var all = items.ToArray();
            items.Clear();
            foreach (var d in all) d.Dispose();
        }

        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            Clear();
        }

        public bool Contains(IDisposable item) { return items.Contains(item); }
        public void CopyTo(IDisposable[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
        public IEnumerator<IDisposable> GetEnumerator() { return new List<IDisposable>(items).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // ---------------------------------------------------------------- subjects

    /// <summary>A hot sequence: OnNext goes to the current subscribers; a late subscriber to a finished subject gets the end at once.</summary>
    public class Subject<T> : ISubject<T>
    {
        /// <summary>
        /// Nothing here takes a lock, and the class has no Dispose or HasObservers. UniRx's
        /// Subject, by contrast, locks around its observers and is IDisposable.
        /// </summary>
        readonly ObserverList<T> observers = new ObserverList<T>();
        internal bool stopped;
        Exception error;

        public void OnNext(T value) { if (!stopped) observers.OnNext(value); }
        /// <summary>
        /// A null error is accepted here: current observers receive it as null, and a later
        /// subscriber gets OnCompleted, because Subscribe tests for a stored error. UniRx's Subject
        /// throws ArgumentNullException for a null error.
        /// </summary>
        public void OnError(Exception error)
        {
            if (stopped) return;
            stopped = true;
            this.error = error;
            observers.OnError(error);
        }
        public void OnCompleted()
        {
            if (stopped) return;
            stopped = true;
            observers.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (!stopped) return observers.Add(observer);
            if (error != null) observer.OnError(error);
            else observer.OnCompleted();
            return Disposable.Empty;
        }

    }

    /// <summary>A subject that replays its last bufferSize values (all when unbounded) to each new subscriber, then its end if it has finished.</summary>
    public class ReplaySubject<T> : ISubject<T>
    {
        readonly Subject<T> subject = new Subject<T>();
        readonly Queue<T> buffer = new Queue<T>();
        /// <summary>
        /// Only a count bounds the buffer. UniRx's ReplaySubject can also take a time window and a
        /// scheduler, and this stub has no constructor for either.
        /// </summary>
        readonly int bufferSize;

        public ReplaySubject() : this(int.MaxValue) { }
        public ReplaySubject(int bufferSize)
        {
            if (bufferSize < 0) throw new ArgumentOutOfRangeException("bufferSize");
            this.bufferSize = bufferSize;
        }

        public void OnNext(T value)
        {
            if (subject.stopped) return;
            buffer.Enqueue(value);
            while (buffer.Count > bufferSize) buffer.Dequeue();
            subject.OnNext(value);
        }
        public void OnError(Exception error) { subject.OnError(error); }
        public void OnCompleted() { subject.OnCompleted(); }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var replay = buffer.ToArray();
            if (subject.stopped)
            {
                foreach (var v in replay) observer.OnNext(v);
                return subject.Subscribe(observer);
            }
            var subscription = subject.Subscribe(observer);
            foreach (var v in replay) observer.OnNext(v);
            return subscription;
        }

    }

    /// <summary>A subject that holds a current value and gives it to each new subscriber.</summary>
    public class BehaviorSubject<T> : ISubject<T>
    {
        readonly Subject<T> subject = new Subject<T>();
        /// <summary>
        /// UniRx's BehaviorSubject exposes this as a public Value property; here it can only be
        /// read by subscribing.
        /// </summary>
        T value;

        public BehaviorSubject(T defaultValue) { value = defaultValue; }

        public void OnNext(T value)
        {
            if (subject.stopped) return;
            this.value = value;
            subject.OnNext(value);
        }
        public void OnError(Exception error) { subject.OnError(error); }
        public void OnCompleted() { subject.OnCompleted(); }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (subject.stopped) return subject.Subscribe(observer);
            var subscription = subject.Subscribe(observer);
            observer.OnNext(value);
            return subscription;
        }

    }

    // ---------------------------------------------------------------- message broker

    public interface IMessagePublisher
    {
        void Publish<T>(T message);
    }

    public interface IMessageReceiver
    {
        IObservable<T> Receive<T>();
    }

    public interface IMessageBroker : IMessagePublisher, IMessageReceiver { }

    /// <summary>An in-memory broker: one hot stream per message type, delivered synchronously; a message with no receiver yet is dropped.</summary>
    public class MessageBroker : IMessageBroker
    {
        public static readonly IMessageBroker Default = new MessageBroker();

        /// <summary>
        /// This dictionary is never locked and the broker has no Dispose, whereas UniRx's
        /// MessageBroker locks its dictionary and is IDisposable.
        /// </summary>
        readonly Dictionary<Type, object> notifiers = new Dictionary<Type, object>();

        public void Publish<T>(T message)
        {
            object notifier;
            if (notifiers.TryGetValue(typeof(T), out notifier)) ((Subject<T>)notifier).OnNext(message);
        }

        public IObservable<T> Receive<T>()
        {
            object notifier;
            if (!notifiers.TryGetValue(typeof(T), out notifier))
            {
                notifier = new Subject<T>();
                notifiers.Add(typeof(T), notifier);
            }
            return ((Subject<T>)notifier).AsObservable();
        }
    }
}
