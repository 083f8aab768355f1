// UniRx replacement: the engine bridge (MainThreadDispatcher, coroutines, UI events, lifetimes, pointer triggers).
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UniRx
{
    /// <summary>
    /// Runs the time and frame operators from its Update and hosts their coroutines; it also turns
    /// the application messages into streams, raised inside the engine's message. It lives on a
    /// DontDestroyOnLoad object made on first use and made again after it was destroyed.
    /// </summary>
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        sealed class Item : IDisposable
        {
            public float Time;
            public int Frame;
            public Action Action;
            public bool Cancelled;
            public void Dispose() { Cancelled = true; }
        }

        static MainThreadDispatcher instance;

        List<Item> items = new List<Item>();
        readonly Subject<Unit> quit = new Subject<Unit>();
        readonly Subject<bool> pause = new Subject<bool>();
        readonly Subject<bool> focus = new Subject<bool>();

        internal static MainThreadDispatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<MainThreadDispatcher>();
                }
                return instance;
            }
        }

        /// <summary>Runs the action in the Update of a frame at least frames after this one, once Time.time has reached time.</summary>
        internal static IDisposable ScheduleAt(float time, int frames, Action action)
        {
            var item = new Item { Time = time, Frame = UnityEngine.Time.frameCount + frames, Action = action };
            Instance.items.Add(item);
            return item;
        }

        void Update()
        {
            var now = UnityEngine.Time.time;
            var frame = UnityEngine.Time.frameCount;
            var pending = items;
            items = new List<Item>();
            var due = new List<Item>();
            foreach (var item in pending)
            {
                if (item.Cancelled) continue;
                if (now >= item.Time && frame >= item.Frame) due.Add(item);
                else items.Add(item);
            }
            foreach (var item in due)
            {
                if (item.Cancelled) continue;
                try { item.Action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        void OnApplicationQuit() { quit.OnNext(Unit.Default); }
        void OnApplicationPause(bool pauseStatus) { pause.OnNext(pauseStatus); }
        void OnApplicationFocus(bool hasFocus) { focus.OnNext(hasFocus); }

        public static IObservable<Unit> OnApplicationQuitAsObservable() { return Instance.quit.AsObservable(); }
        public static IObservable<bool> OnApplicationPauseAsObservable() { return Instance.pause.AsObservable(); }
        public static IObservable<bool> OnApplicationFocusAsObservable() { return Instance.focus.AsObservable(); }

        /// <summary>Runs the routine on the dispatcher until it ends or the returned handle is disposed, then calls onEnd if it ended.</summary>
        internal static IDisposable Run(IEnumerator routine, Action<object> onYield, Action onEnd)
        {
            var stopped = false;
            Instance.StartCoroutine(Guard(routine, () => stopped, onYield, onEnd));
            return Disposable.Create(() => stopped = true);
        }

        static IEnumerator Guard(IEnumerator routine, Func<bool> stopped, Action<object> onYield, Action onEnd)
        {
            while (!stopped() && routine.MoveNext())
            {
                yield return routine.Current;
                if (onYield != null && !stopped()) onYield(routine.Current);
            }
            if (!stopped() && onEnd != null) onEnd();
        }
    }

    public static partial class Observable
    {
        /// <summary>Runs the coroutine; emits one Unit and completes when it ends. Dispose stops it.</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine)
        {
            return Defer(() => coroutine().ToObservable());
        }

        /// <summary>Runs the coroutine, which reports to the observer it is given. Dispose stops it.</summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
        {
            return Create<T>(o => MainThreadDispatcher.Run(coroutine(o), null, null));
        }

        /// <summary>Runs the coroutine; emits one Unit when it ends (or one at each yield when publishEveryYield), then completes.</summary>
        public static IObservable<Unit> ToObservable(this IEnumerator coroutine, bool publishEveryYield = false)
        {
            return Create<Unit>(o => MainThreadDispatcher.Run(coroutine,
                publishEveryYield ? (Action<object>)(_ => o.OnNext(Unit.Default)) : null,
                () =>
                {
                    if (!publishEveryYield) o.OnNext(Unit.Default);
                    o.OnCompleted();
                }));
        }

        /// <summary>Subscribes in a coroutine on the dispatcher that ends when the sequence ends; an error is thrown there.</summary>
        public static Coroutine StartAsCoroutine<T>(this IObservable<T> source)
        {
            return MainThreadDispatcher.Instance.StartCoroutine(WaitFor(source));
        }

        static IEnumerator WaitFor<T>(IObservable<T> source)
        {
            var done = false;
            Exception error = null;
            using (source.Subscribe(Observer<T>(_ => { }, e => { error = e; done = true; }, () => done = true)))
            {
                while (!done) yield return null;
            }
            if (error != null) throw error;
        }

        /// <summary>Emits the operation once it is done, then completes.</summary>
        public static IObservable<AsyncOperation> AsObservable(this AsyncOperation asyncOperation)
        {
            return Create<AsyncOperation>(o =>
            {
                var poll = new SerialDisposable();
                Action check = null;
                check = () =>
                {
                    if (!asyncOperation.isDone)
                    {
                        poll.Disposable = ScheduleFrames(1, check);
                        return;
                    }
                    o.OnNext(asyncOperation);
                    o.OnCompleted();
                };
                check();
                return poll;
            });
        }

        // ------------------------------------------------------------ UI events

        public static IObservable<Unit> AsObservable(this UnityEvent unityEvent)
        {
            return Create<Unit>(o =>
            {
                UnityAction handler = () => o.OnNext(Unit.Default);
                unityEvent.AddListener(handler);
                return Disposable.Create(() => unityEvent.RemoveListener(handler));
            });
        }

        public static IObservable<T> AsObservable<T>(this UnityEvent<T> unityEvent)
        {
            return Create<T>(o =>
            {
                UnityAction<T> handler = o.OnNext;
                unityEvent.AddListener(handler);
                return Disposable.Create(() => unityEvent.RemoveListener(handler));
            });
        }

        public static IObservable<Unit> OnClickAsObservable(this Button button)
        {
            return button.onClick.AsObservable();
        }

        /// <summary>Each change of the toggle; not its current value (CareerView sets the toggle first and expects no call).</summary>
        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle)
        {
            // UniRx's own version sends the toggle's isOn once at subscription, before any change;
            // this one passes on the onValueChanged event only, so a subscriber learns the value
            // only when it next changes.
            return toggle.onValueChanged.AsObservable();
        }

        public static IObservable<string> OnEndEditAsObservable(this InputField inputField)
        {
            return inputField.onEndEdit.AsObservable();
        }

        // ------------------------------------------------------------ lifetimes

        /// <summary>Passes the source until the component's object is destroyed.</summary>
        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, Component target)
        {
            if (target == null) return Empty<T>();
            return source.TakeUntil(GetOrAdd<ObservableDestroyTrigger>(target.gameObject).OnDestroyAsObservable());
        }

        /// <summary>Passes the source until the object is disabled.</summary>
        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, GameObject target)
        {
            if (target == null) return Empty<T>();
            return source.TakeUntil(GetOrAdd<ObservableDisableTrigger>(target).OnDisableAsObservable());
        }

        internal static T GetOrAdd<T>(GameObject target) where T : Component
        {
            var component = target.GetComponent<T>();
            if (component == null) component = target.AddComponent<T>();
            return component;
        }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        /// <summary>Disposes with the object's destruction, at once if it is already gone.</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            Observable.GetOrAdd<ObservableDestroyTrigger>(gameObject).AddDisposableOnDestroy(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            return disposable.AddTo(component == null ? null : component.gameObject);
        }
    }
}

namespace UniRx.Triggers
{
    /// <summary>A trigger's streams complete when its object is destroyed.</summary>
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
        void OnDestroy() { RaiseOnCompletedOnDestroy(); }
        protected abstract void RaiseOnCompletedOnDestroy();
    }

    public sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        bool destroyed;
        readonly Subject<Unit> onDestroy = new Subject<Unit>();
        readonly CompositeDisposable disposeOnDestroy = new CompositeDisposable();

        void OnDestroy()
        {
            if (destroyed) return;
            destroyed = true;
            disposeOnDestroy.Dispose();
            onDestroy.OnNext(Unit.Default);
            onDestroy.OnCompleted();
        }

        /// <summary>One Unit when the object is destroyed; at once if it already is.</summary>
        public IObservable<Unit> OnDestroyAsObservable()
        {
            return destroyed || this == null ? Observable.ReturnUnit() : onDestroy;
        }

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (destroyed || this == null) disposable.Dispose();
            else disposeOnDestroy.Add(disposable);
        }
    }

    public sealed class ObservableDisableTrigger : ObservableTriggerBase
    {
        readonly Subject<Unit> onDisable = new Subject<Unit>();

        void OnDisable() { onDisable.OnNext(Unit.Default); }
        public IObservable<Unit> OnDisableAsObservable() { return onDisable; }
        protected override void RaiseOnCompletedOnDestroy() { onDisable.OnCompleted(); }
    }

    public sealed class ObservablePointerClickTrigger : ObservableTriggerBase, IPointerClickHandler
    {
        readonly Subject<PointerEventData> onPointerClick = new Subject<PointerEventData>();

        public void OnPointerClick(PointerEventData eventData) { onPointerClick.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerClickAsObservable() { return onPointerClick; }
        protected override void RaiseOnCompletedOnDestroy() { onPointerClick.OnCompleted(); }
    }

    public sealed class ObservablePointerDownTrigger : ObservableTriggerBase, IPointerDownHandler
    {
        readonly Subject<PointerEventData> onPointerDown = new Subject<PointerEventData>();

        public void OnPointerDown(PointerEventData eventData) { onPointerDown.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerDownAsObservable() { return onPointerDown; }
        protected override void RaiseOnCompletedOnDestroy() { onPointerDown.OnCompleted(); }
    }

    public sealed class ObservablePointerUpTrigger : ObservableTriggerBase, IPointerUpHandler
    {
        readonly Subject<PointerEventData> onPointerUp = new Subject<PointerEventData>();

        public void OnPointerUp(PointerEventData eventData) { onPointerUp.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerUpAsObservable() { return onPointerUp; }
        protected override void RaiseOnCompletedOnDestroy() { onPointerUp.OnCompleted(); }
    }

    public sealed class ObservablePointerExitTrigger : ObservableTriggerBase, IPointerExitHandler
    {
        readonly Subject<PointerEventData> onPointerExit = new Subject<PointerEventData>();

        public void OnPointerExit(PointerEventData eventData) { onPointerExit.OnNext(eventData); }
        public IObservable<PointerEventData> OnPointerExitAsObservable() { return onPointerExit; }
        protected override void RaiseOnCompletedOnDestroy() { onPointerExit.OnCompleted(); }
    }

    /// <summary>Pointer streams of a UI object, through a trigger added to it; empty for a destroyed object.</summary>
    public static class ObservableTriggerExtensions
    {
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this UIBehaviour component)
        {
            return component == null ? Observable.Empty<PointerEventData>() : Observable.GetOrAdd<ObservablePointerDownTrigger>(component.gameObject).OnPointerDownAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this UIBehaviour component)
        {
            return component == null ? Observable.Empty<PointerEventData>() : Observable.GetOrAdd<ObservablePointerUpTrigger>(component.gameObject).OnPointerUpAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerExitAsObservable(this UIBehaviour component)
        {
            return component == null ? Observable.Empty<PointerEventData>() : Observable.GetOrAdd<ObservablePointerExitTrigger>(component.gameObject).OnPointerExitAsObservable();
        }
    }
}
