// UniRx replacement: reactive properties, ReactiveCollection and ReactiveDictionary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// A value that notifies its subscribers when it changes. A subscriber gets the current value
    /// at once. The serializer fills the field named value.
    /// </summary>
    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>
    {
        [SerializeField] protected T value;
        [NonSerialized] ObserverList<T> observers;

        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        ObserverList<T> Observers { get { return observers ?? (observers = new ObserverList<T>()); } }

        /// <summary>Setting an equal value notifies no one.</summary>
        public T Value
        {
            get { return value; }
            set { if (!EqualityComparer<T>.Default.Equals(this.value, value)) SetValueAndForceNotify(value); }
        }

        public void SetValueAndForceNotify(T value)
        {
            this.value = value;
            Observers.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var subscription = Observers.Add(observer);
            observer.OnNext(value);
            return subscription;
        }

        public override string ToString() { return value == null ? "(null)" : value.ToString(); }
    }

    [Serializable] public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty() { }
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    [Serializable] public class DoubleReactiveProperty : ReactiveProperty<double>
    {
        public DoubleReactiveProperty() { }
        public DoubleReactiveProperty(double initialValue) : base(initialValue) { }
    }

    [Serializable] public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty() { }
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    [Serializable] public class StringReactiveProperty : ReactiveProperty<string>
    {
        public StringReactiveProperty() { }
    }

    /// <summary>
    /// Follows a source from construction on: it keeps the latest value, skips repeats and gives
    /// the value to each new subscriber, also after the source has completed.
    /// </summary>
    public class ReadOnlyReactiveProperty<T> : IObservable<T>
    {
        readonly ObserverList<T> observers = new ObserverList<T>();
        T latest;
        bool hasValue, completed;
        Exception error;

        public ReadOnlyReactiveProperty(IObservable<T> source)
        {
            source.Subscribe(new AnonymousObserver<T>(OnSourceNext, OnSourceError, OnSourceCompleted));
        }

        public T Value { get { return latest; } }

        void OnSourceNext(T v)
        {
            if (hasValue && EqualityComparer<T>.Default.Equals(latest, v)) return;
            latest = v;
            hasValue = true;
            observers.OnNext(v);
        }

        void OnSourceError(Exception e)
        {
            error = e;
            completed = true;
            observers.OnError(e);
        }

        void OnSourceCompleted()
        {
            completed = true;
            observers.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (completed)
            {
                if (hasValue) observer.OnNext(latest);
                if (error != null) observer.OnError(error);
                else observer.OnCompleted();
                return Disposable.Empty;
            }
            var subscription = observers.Add(observer);
            if (hasValue) observer.OnNext(latest);
            return subscription;
        }
    }

    public static partial class Observable
    {
        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source)
        {
            return new ReadOnlyReactiveProperty<T>(source);
        }

        /// <summary>A property that takes each value of the source.</summary>
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source)
        {
            var property = new ReactiveProperty<T>();
            source.Subscribe(x => property.Value = x);
            return property;
        }
    }

    // ---------------------------------------------------------------- collections

    public struct CollectionAddEvent<T>
    {
        public CollectionAddEvent(int index, T value) : this() { Index = index; Value = value; }
        public int Index { get; private set; }
        public T Value { get; private set; }
    }

    public struct CollectionRemoveEvent<T>
    {
        public CollectionRemoveEvent(int index, T value) : this() { Index = index; Value = value; }
        public int Index { get; private set; }
        public T Value { get; private set; }
    }

    /// <summary>A list that reports adds, removes and count changes. Clear reports no remove per item.</summary>
    [Serializable]
    public class ReactiveCollection<T> : Collection<T>
    {
        [NonSerialized] Subject<CollectionAddEvent<T>> add;
        [NonSerialized] Subject<CollectionRemoveEvent<T>> remove;
        [NonSerialized] Subject<int> countChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (add != null) add.OnNext(new CollectionAddEvent<T>(index, item));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            if (remove != null) remove.OnNext(new CollectionRemoveEvent<T>(index, old));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        /// <summary>
        /// Clearing raises only the count change in this stub, and only when the list was not
        /// empty; UniRx's ReactiveCollection also raises a reset event on Clear, and this stub has
        /// no such event.
        /// </summary>
        protected override void ClearItems()
        {
            var before = Count;
            base.ClearItems();
            if (before > 0 && countChanged != null) countChanged.OnNext(Count);
        }

        /// <summary>
        /// SetItem is not overridden, so replacing an item through the indexer reports nothing
        /// here, unlike UniRx, whose ReactiveCollection raises a replace event for it.
        /// </summary>
        public IObservable<CollectionAddEvent<T>> ObserveAdd() { return add ?? (add = new Subject<CollectionAddEvent<T>>()); }
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() { return remove ?? (remove = new Subject<CollectionRemoveEvent<T>>()); }

        /// <summary>The new count after each change; with notifyCurrentCount, the current count first.</summary>
        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var changes = countChanged ?? (countChanged = new Subject<int>());
            return notifyCurrentCount ? Observable.Defer(() => changes.StartWith(Count)) : changes;
        }
    }

    public struct DictionaryAddEvent<TKey, TValue>
    {
        public DictionaryAddEvent(TKey key, TValue value) : this() { Key = key; Value = value; }
        public TKey Key { get; private set; }
        public TValue Value { get; private set; }
    }

    public struct DictionaryReplaceEvent<TKey, TValue>
    {
        /// <summary>
        /// The replace event carries only the key and the new value in this stub; UniRx's
        /// DictionaryReplaceEvent also carries the old value.
        /// </summary>
        public DictionaryReplaceEvent(TKey key, TValue newValue) : this() { Key = key; NewValue = newValue; }
        public TKey Key { get; private set; }
        public TValue NewValue { get; private set; }
    }

    /// <summary>A dictionary that reports adds and replacements; setting an existing key is a replacement, even to an equal value.</summary>
    [Serializable]
    public class ReactiveDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> inner = new Dictionary<TKey, TValue>();
        [NonSerialized] Subject<DictionaryAddEvent<TKey, TValue>> add;
        [NonSerialized] Subject<DictionaryReplaceEvent<TKey, TValue>> replace;

        public TValue this[TKey key]
        {
            get { return inner[key]; }
            set
            {
                if (inner.ContainsKey(key))
                {
                    inner[key] = value;
                    if (replace != null) replace.OnNext(new DictionaryReplaceEvent<TKey, TValue>(key, value));
                }
                else Add(key, value);
            }
        }

        public void Add(TKey key, TValue value)
        {
            inner.Add(key, value);
            if (add != null) add.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
        }

        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() { return add ?? (add = new Subject<DictionaryAddEvent<TKey, TValue>>()); }
        public IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace() { return replace ?? (replace = new Subject<DictionaryReplaceEvent<TKey, TValue>>()); }

        public int Count { get { return inner.Count; } }
        public ICollection<TKey> Keys { get { return inner.Keys; } }
        public ICollection<TValue> Values { get { return inner.Values; } }
        public bool ContainsKey(TKey key) { return inner.ContainsKey(key); }
        /// <summary>
        /// Removing a key reports nothing in this stub, unlike UniRx's ReactiveDictionary, which
        /// raises a remove event and a count change.
        /// </summary>
        public bool Remove(TKey key) { return inner.Remove(key); }
        public bool TryGetValue(TKey key, out TValue value) { return inner.TryGetValue(key, out value); }
        /// <summary>
        /// Clearing reports nothing in this stub, unlike UniRx's ReactiveDictionary, which raises a
        /// reset event and a count change when it held entries.
        /// </summary>
        public void Clear() { inner.Clear(); }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return inner.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly { get { return false; } }
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)inner).Contains(item); }
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { ((ICollection<KeyValuePair<TKey, TValue>>)inner).CopyTo(array, arrayIndex); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)inner).Remove(item); }
    }
}
