// UniRx replacement: time and frame operators, run on the engine clock by MainThreadDispatcher.
using System;
using UnityEngine;

namespace UniRx
{
    public interface IScheduler
    {
        /// <summary>Wall-clock time that advances with the engine clock (Time.time).</summary>
        DateTimeOffset Now { get; }

        /// <summary>Runs the action on a later frame, once dueTime (negative counts as zero) has passed on the engine clock.</summary>
        IDisposable Schedule(TimeSpan dueTime, Action action);
    }

    public static class Scheduler
    {
        public static class DefaultSchedulers
        {
            static readonly IScheduler engineClock = new EngineClockScheduler();
            public static IScheduler TimeBasedOperations { get { return engineClock; } }
        }

        sealed class EngineClockScheduler : IScheduler
        {
            DateTimeOffset epoch;
            float lastTime = float.MaxValue;

            public DateTimeOffset Now
            {
                get
                {
                    // The epoch is taken when the engine clock starts (or restarts after a reset).
                    var t = Time.time;
                    if (t < lastTime) epoch = DateTimeOffset.UtcNow - TimeSpan.FromSeconds(t);
                    lastTime = t;
                    return epoch + TimeSpan.FromSeconds(t);
                }
            }

            public IDisposable Schedule(TimeSpan dueTime, Action action)
            {
                return MainThreadDispatcher.ScheduleAt(Time.time + (float)Math.Max(0, dueTime.TotalSeconds), 1, action);
            }
        }
    }

    /// <summary>
    /// Only Update is defined in this stub, so the frameCountType arguments below can only be
    /// Update, and IntervalFrame, DelayFrame and ThrottleFrame never read them; UniRx also offers
    /// FixedUpdate and EndOfFrame.
    /// </summary>
    public enum FrameCountType { Update }

    public static partial class Observable
    {
        static IScheduler DefaultScheduler { get { return Scheduler.DefaultSchedulers.TimeBasedOperations; } }

        static IDisposable ScheduleFrames(int frames, Action action)
        {
            return MainThreadDispatcher.ScheduleAt(0f, Math.Max(1, frames), action);
        }

        // ------------------------------------------------------------ sources

        public static IObservable<long> Timer(TimeSpan dueTime) { return Timer(dueTime, DefaultScheduler); }

        /// <summary>Emits 0 once dueTime has passed, then completes.</summary>
        public static IObservable<long> Timer(TimeSpan dueTime, IScheduler scheduler)
        {
            return Create<long>(o => scheduler.Schedule(dueTime, () =>
            {
                o.OnNext(0L);
                o.OnCompleted();
            }));
        }

        public static IObservable<long> Interval(TimeSpan period) { return Interval(period, DefaultScheduler); }

        /// <summary>Emits 0, 1, 2 ... one period apart, the first one period after subscribing; at most one a frame.</summary>
        public static IObservable<long> Interval(TimeSpan period, IScheduler scheduler)
        {
            return Create<long>(o =>
            {
                var count = 0L;
                var next = scheduler.Now + period;
                var timer = new SerialDisposable();
                Action tick = null;
                tick = () =>
                {
                    next += period;
                    timer.Disposable = scheduler.Schedule(next - scheduler.Now, tick);
                    o.OnNext(count++);
                };
                timer.Disposable = scheduler.Schedule(period, tick);
                return timer;
            });
        }

        /// <summary>Emits 0, 1, 2 ... every intervalFrameCount frames, the first after that many frames.</summary>
        public static IObservable<long> IntervalFrame(int intervalFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Create<long>(o =>
            {
                var count = 0L;
                var timer = new SerialDisposable();
                Action tick = null;
                tick = () =>
                {
                    timer.Disposable = ScheduleFrames(intervalFrameCount, tick);
                    o.OnNext(count++);
                };
                timer.Disposable = ScheduleFrames(intervalFrameCount, tick);
                return timer;
            });
        }

        /// <summary>Emits 0, 1, 2 ... once every frame, from the next frame on.</summary>
        public static IObservable<long> EveryUpdate() { return IntervalFrame(1); }

        public static IObservable<bool> EveryApplicationFocus() { return MainThreadDispatcher.OnApplicationFocusAsObservable(); }
        public static IObservable<bool> EveryApplicationPause() { return MainThreadDispatcher.OnApplicationPauseAsObservable(); }
        public static IObservable<Unit> OnceApplicationQuit() { return MainThreadDispatcher.OnApplicationQuitAsObservable().Take(1); }

        // ------------------------------------------------------------ operators

        public static IObservable<T> DelaySubscription<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler)
        {
            return Create<T>(o =>
            {
                var subscription = new SerialDisposable();
                subscription.Disposable = scheduler.Schedule(dueTime, () => subscription.Disposable = source.Subscribe(o));
                return subscription;
            });
        }

        /// <summary>Shifts every value and the completion by dueTime (negative counts as zero); an error passes at once.</summary>
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Create<T>(o =>
            {
                return Shift(source, o, action => DefaultScheduler.Schedule(dueTime, action));
            });
        }

        /// <summary>Shifts every value and the completion by frameCount frames.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Create<T>(o =>
            {
                return Shift(source, o, action => ScheduleFrames(frameCount, action));
            });
        }

        static IDisposable Shift<T>(IObservable<T> source, IObserver<T> o, Func<Action, IDisposable> schedule)
        {
            var pending = new CompositeDisposable();
            Action<Action> later = action =>
            {
                IDisposable timer = null;
                timer = schedule(() =>
                {
                    pending.Remove(timer);
                    action();
                });
                pending.Add(timer);
            };
            pending.Add(source.Subscribe(Observer<T>(x => later(() => o.OnNext(x)), o.OnError, () => later(o.OnCompleted))));
            return pending;
        }

        /// <summary>Emits a value once dueTime has passed with no newer value.</summary>
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Throttle(source, action => DefaultScheduler.Schedule(dueTime, action));
        }

        /// <summary>Emits a value once frameCount frames have passed with no newer value.</summary>
        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Throttle(source, action => ScheduleFrames(frameCount, action));
        }

        static IObservable<T> Throttle<T>(IObservable<T> source, Func<Action, IDisposable> schedule)
        {
            return Create<T>(o =>
            {
                var timer = new SerialDisposable();
                var hasValue = false;
                var latest = default(T);
                var subscription = source.Subscribe(Observer<T>(x =>
                {
                    hasValue = true;
                    latest = x;
                    timer.Disposable = schedule(() =>
                    {
                        hasValue = false;
                        o.OnNext(latest);
                    });
                }, e =>
                {
                    timer.Dispose();
                    o.OnError(e);
                }, () =>
                {
                    timer.Dispose();
                    if (hasValue) o.OnNext(latest);
                    o.OnCompleted();
                }));
                return Disposable.Create(() => { timer.Dispose(); subscription.Dispose(); });
            });
        }

        /// <summary>Emits a value, then drops the values that follow within dueTime of it.</summary>
        public static IObservable<T> ThrottleFirst<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Create<T>(o =>
            {
                var open = true;
                var timer = new SerialDisposable();
                var subscription = source.Subscribe(Observer<T>(x =>
                {
                    if (!open) return;
                    open = false;
                    timer.Disposable = DefaultScheduler.Schedule(dueTime, () => open = true);
                    o.OnNext(x);
                }, o.OnError, o.OnCompleted));
                return Disposable.Create(() => { timer.Dispose(); subscription.Dispose(); });
            });
        }

        /// <summary>Every interval, emits the latest value if a new one came since the last sample.</summary>
        public static IObservable<T> Sample<T>(this IObservable<T> source, TimeSpan interval)
        {
            return Create<T>(o =>
            {
                var hasValue = false;
                var latest = default(T);
                Action flush = () =>
                {
                    if (!hasValue) return;
                    hasValue = false;
                    o.OnNext(latest);
                };
                var group = new CompositeDisposable();
                group.Add(Interval(interval).Subscribe(Observer<long>(_ => flush(), o.OnError, Nop)));
                group.Add(source.Subscribe(Observer<T>(x =>
                {
                    hasValue = true;
                    latest = x;
                }, o.OnError, () =>
                {
                    flush();
                    o.OnCompleted();
                })));
                return group;
            });
        }

        /// <summary>Fails with a TimeoutException when dueTime passes without a value, counted from the subscription and from each value.</summary>
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Create<T>(o =>
            {
                var timer = new SerialDisposable();
                Action arm = () => timer.Disposable = DefaultScheduler.Schedule(dueTime, () => o.OnError(new TimeoutException()));
                arm();
                var subscription = source.Subscribe(Observer<T>(x =>
                {
                    arm();
                    o.OnNext(x);
                }, e =>
                {
                    timer.Dispose();
                    o.OnError(e);
                }, () =>
                {
                    timer.Dispose();
                    o.OnCompleted();
                }));
                return Disposable.Create(() => { timer.Dispose(); subscription.Dispose(); });
            });
        }
    }
}
