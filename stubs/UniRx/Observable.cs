// UniRx replacement: the static class Observable, its factories and its plain (untimed) operators; what an operator's own function throws goes to OnError, as in UniRx.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UniRx
{
    public static partial class Observable
    {
        // ------------------------------------------------------------ subscribe

        static readonly Action<Exception> Rethrow = e => { throw e; };
        static readonly Action Nop = () => { };

        static IObserver<T> Observer<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return new AnonymousObserver<T>(onNext, onError, onCompleted);
        }

        /// <summary>
        /// Runs an operator's own function (selector, predicate, action) as UniRx does: what it throws
        /// goes to the observer's OnError, not out of OnNext, and false tells the operator to stop.
        /// </summary>
        static bool Call<TO, TR>(IObserver<TO> o, Func<TR> function, out TR result)
        {
            try
            {
                result = function();
                return true;
            }
            catch (Exception e)
            {
                result = default(TR);
                o.OnError(e);
                return false;
            }
        }

        /// <summary>
        /// None of these methods checks its arguments for null, whereas UniRx throws
        /// ArgumentNullException at the call; here a null only fails where it is first used.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source)
        {
            return source.Subscribe(Observer<T>(_ => { }, Rethrow, Nop));
        }

        /// <summary>Subscribes with an OnNext handler; an error that reaches it is rethrown.</summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(Observer(onNext, Rethrow, Nop));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return source.Subscribe(Observer(onNext, onError, Nop));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        {
            return source.Subscribe(Observer(onNext, Rethrow, onCompleted));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return source.Subscribe(Observer(onNext, onError, onCompleted));
        }

        // ------------------------------------------------------------ factories

        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            return new AnonymousObservable<T>(subscribe);
        }

        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory)
        {
            // A factory that throws makes this Subscribe throw, whereas UniRx's Defer turns the
            // exception into OnError.
            return Create<T>(o => observableFactory().Subscribe(o));
        }

        /// <summary>Emits the value and completes, inside Subscribe.</summary>
        public static IObservable<T> Return<T>(T value)
        {
            // The value is always sent synchronously, and there is no overload that takes a
            // scheduler, as UniRx has.
            return Create<T>(o =>
            {
                o.OnNext(value);
                o.OnCompleted();
                return Disposable.Empty;
            });
        }

        public static IObservable<Unit> ReturnUnit() { return Return(Unit.Default); }

        public static IObservable<T> Empty<T>()
        {
            return Create<T>(o =>
            {
                o.OnCompleted();
                return Disposable.Empty;
            });
        }

        public static IObservable<T> Never<T>() { return Create<T>(o => Disposable.Empty); }

        /// <summary>Never emits; the argument only fixes the element type.</summary>
        public static IObservable<T> Never<T>(T witness) { return Never<T>(); }

        public static IObservable<T> Throw<T>(Exception error)
        {
            return Create<T>(o =>
            {
                o.OnError(error);
                return Disposable.Empty;
            });
        }

        /// <summary>Adds the handler on subscribe and removes it on dispose; each call of the handler is one Unit.</summary>
        public static IObservable<Unit> FromEvent(Action<Action> addHandler, Action<Action> removeHandler)
        {
            return Create<Unit>(o =>
            {
                Action handler = () => o.OnNext(Unit.Default);
                addHandler(handler);
                return Disposable.Create(() => removeHandler(handler));
            });
        }

        // ------------------------------------------------------------ projection and filtering

        public static IObservable<T> AsObservable<T>(this IObservable<T> source)
        {
            return Create<T>(o => source.Subscribe(o));
        }

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
        {
            return Create<TR>(o => source.Subscribe(Observer<T>(x => { if (Call(o, () => selector(x), out var v)) o.OnNext(v); }, o.OnError, o.OnCompleted)));
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o => source.Subscribe(Observer<T>(x => { if (Call(o, () => predicate(x), out var pass) && pass) o.OnNext(x); }, o.OnError, o.OnCompleted)));
        }

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IEnumerable<TR>> selector)
        {
            return source.SelectMany(selector, (x, y) => y);
        }

        public static IObservable<TR> SelectMany<T, TC, TR>(this IObservable<T> source, Func<T, IEnumerable<TC>> collectionSelector, Func<T, TC, TR> resultSelector)
        {
            return Create<TR>(o => source.Subscribe(Observer<T>(x =>
            {
                if (!Call(o, () => collectionSelector(x).ToList(), out var ys)) return;
                foreach (var y in ys)
                {
                    if (!Call(o, () => resultSelector(x, y), out var r)) return;
                    o.OnNext(r);
                }
            }, o.OnError, o.OnCompleted)));
        }

        /// <summary>Merges the inner sequences; completes once the source and every inner sequence have completed.</summary>
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
        {
            return Create<TR>(o =>
            {
                var group = new CompositeDisposable();
                var active = 1;
                Action done = () => { if (--active == 0) o.OnCompleted(); };
                var outer = new SingleAssignment();
                group.Add(outer);
                outer.Disposable = source.Subscribe(Observer<T>(x =>
                {
                    if (!Call(o, () => selector(x), out var next)) return;
                    active++;
                    var inner = new SingleAssignment();
                    group.Add(inner);
                    inner.Disposable = next.Subscribe(Observer<TR>(o.OnNext, o.OnError, () => { group.Remove(inner); done(); }));
                }, o.OnError, done));
                return group;
            });
        }

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source)
        {
            return source.Select(_ => Unit.Default);
        }

        /// <summary>Drops the values and emits one Unit when the source completes.</summary>
        public static IObservable<Unit> AsSingleUnitObservable<T>(this IObservable<T> source)
        {
            return Create<Unit>(o => source.Subscribe(Observer<T>(_ => { }, o.OnError, () =>
            {
                o.OnNext(Unit.Default);
                o.OnCompleted();
            })));
        }

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
        {
            return source.DistinctUntilChanged(x => x);
        }

        public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector)
        {
            return Create<T>(o =>
            {
                var hasLast = false;
                var last = default(TKey);
                return source.Subscribe(Observer<T>(x =>
                {
                    if (!Call(o, () => keySelector(x), out var key)) return;
                    if (hasLast && EqualityComparer<TKey>.Default.Equals(last, key)) return;
                    hasLast = true;
                    last = key;
                    o.OnNext(x);
                }, o.OnError, o.OnCompleted));
            });
        }

        public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source)
        {
            return Create<Pair<T>>(o =>
            {
                var hasPrevious = false;
                var previous = default(T);
                return source.Subscribe(Observer<T>(x =>
                {
                    var had = hasPrevious;
                    var p = previous;
                    hasPrevious = true;
                    previous = x;
                    if (had) o.OnNext(new Pair<T>(p, x));
                }, o.OnError, o.OnCompleted));
            });
        }

        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value)
        {
            return Create<T>(o =>
            {
                o.OnNext(value);
                return source.Subscribe(o);
            });
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return Create<T>(o => source.Subscribe(Observer<T>(
                x => { if (Call(o, () => { onNext(x); return true; }, out _)) o.OnNext(x); },
                e => { onError(e); o.OnError(e); },
                () => { onCompleted(); o.OnCompleted(); })));
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        {
            return source.Do(onNext, _ => { }, onCompleted);
        }

        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError)
        {
            return source.Do(_ => { }, onError, Nop);
        }

        public static IObservable<T> Dematerialize<T>(this IObservable<Notification<T>> source)
        {
            return Create<T>(o => source.Subscribe(Observer<Notification<T>>(n => n.Accept(o), o.OnError, o.OnCompleted)));
        }

        // ------------------------------------------------------------ taking and skipping

        public static IObservable<T> Take<T>(this IObservable<T> source, int count)
        {
            return Create<T>(o =>
            {
                // A negative count is treated like zero and completes at once, whereas UniRx's
                // Take throws ArgumentOutOfRangeException for it.
                if (count <= 0)
                {
                    o.OnCompleted();
                    return Disposable.Empty;
                }
                var left = count;
                return source.Subscribe(Observer<T>(x =>
                {
                    if (left <= 0) return;
                    left--;
                    o.OnNext(x);
                    if (left == 0) o.OnCompleted();
                }, o.OnError, o.OnCompleted));
            });
        }

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
        {
            return Create<T>(o =>
            {
                // A negative count skips nothing, whereas UniRx's Skip throws
                // ArgumentOutOfRangeException for it.
                var left = count;
                return source.Subscribe(Observer<T>(x =>
                {
                    if (left > 0) left--;
                    else o.OnNext(x);
                }, o.OnError, o.OnCompleted));
            });
        }

        /// <summary>Passes values while the predicate holds; the first that fails ends the sequence unsent.</summary>
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o => source.Subscribe(Observer<T>(x =>
            {
                if (!Call(o, () => predicate(x), out var pass)) return;
                if (pass) o.OnNext(x);
                else o.OnCompleted();
            }, o.OnError, o.OnCompleted)));
        }

        /// <summary>Passes the source until other emits a value, then completes.</summary>
        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
        {
            return Create<T>(o =>
            {
                var stopped = false;
                var group = new CompositeDisposable();
                group.Add(other.Subscribe(Observer<TOther>(_ => { stopped = true; o.OnCompleted(); }, o.OnError, Nop)));
                if (!stopped) group.Add(source.Subscribe(o));
                return group;
            });
        }

        /// <summary>The first value that matches, then completion; an error if the source ends first.</summary>
        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o => source.Subscribe(Observer<T>(x =>
            {
                if (!Call(o, () => predicate(x), out var pass) || !pass) return;
                o.OnNext(x);
                o.OnCompleted();
            }, o.OnError, () => o.OnError(new InvalidOperationException("sequence is empty")))));
        }

        // ------------------------------------------------------------ errors

        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
            where TException : Exception
        {
            return Create<T>(o =>
            {
                var first = new SingleAssignment();
                var second = new SingleAssignment();
                first.Disposable = source.Subscribe(Observer<T>(o.OnNext, e =>
                {
                    var ex = e as TException;
                    if (ex == null) { o.OnError(e); return; }
                    first.Dispose();
                    second.Disposable = errorHandler(ex).Subscribe(o);
                }, o.OnCompleted));
                return Disposable.Create(() => { first.Dispose(); second.Dispose(); });
            });
        }

        public static IObservable<T> Retry<T>(this IObservable<T> source) { return source.Retry(-1); }

        /// <summary>Subscribes again after an error, at most retryCount subscriptions in all (any number when negative).</summary>
        public static IObservable<T> Retry<T>(this IObservable<T> source, int retryCount)
        {
            return Create<T>(o =>
            {
                var attempts = 0;
                var current = new SerialDisposable();
                Action subscribe = null;
                subscribe = () =>
                {
                    attempts++;
                    var step = new SingleAssignment();
                    current.Disposable = step;
                    step.Disposable = source.Subscribe(Observer<T>(o.OnNext, e =>
                    {
                        step.Dispose();
                        if (retryCount < 0 || attempts < retryCount) subscribe();
                        else o.OnError(e);
                    }, o.OnCompleted));
                };
                subscribe();
                return current;
            });
        }

        // ------------------------------------------------------------ combining

        /// <summary>Both sources at once; completes when both have completed.</summary>
        public static IObservable<T> Merge<T>(this IObservable<T> first, IObservable<T> second)
        {
            return Create<T>(o =>
            {
                var active = 2;
                Action done = () => { if (--active == 0) o.OnCompleted(); };
                var group = new CompositeDisposable();
                group.Add(first.Subscribe(Observer<T>(o.OnNext, o.OnError, done)));
                group.Add(second.Subscribe(Observer<T>(o.OnNext, o.OnError, done)));
                return group;
            });
        }

        /// <summary>Follows whichever source sends anything first and drops the other.</summary>
        public static IObservable<T> Amb<T>(this IObservable<T> first, IObservable<T> second)
        {
            return Create<T>(o =>
            {
                var winner = 0;
                var left = new SingleAssignment();
                var right = new SingleAssignment();
                Func<int, bool> claim = side =>
                {
                    if (winner == 0)
                    {
                        winner = side;
                        (side == 1 ? right : left).Dispose();
                    }
                    return winner == side;
                };
                Func<int, IObserver<T>> observer = side => Observer<T>(
                    x => { if (claim(side)) o.OnNext(x); },
                    e => { if (claim(side)) o.OnError(e); },
                    () => { if (claim(side)) o.OnCompleted(); });
                left.Disposable = first.Subscribe(observer(1));
                if (winner == 0) right.Disposable = second.Subscribe(observer(2));
                return Disposable.Create(() => { left.Dispose(); right.Dispose(); });
            });
        }

        public static IObservable<T> Concat<T>(this IObservable<T> first, IObservable<T> second)
        {
            return Concat(new[] { first, second });
        }

        public static IObservable<T> Concat<T>(params IObservable<T>[] sources)
        {
            return ((IEnumerable<IObservable<T>>)sources).Concat();
        }

        /// <summary>Each source in turn, the next subscribed once the previous completed.</summary>
        public static IObservable<T> Concat<T>(this IEnumerable<IObservable<T>> sources)
        {
            return Create<T>(o =>
            {
                var e = sources.GetEnumerator();
                var disposed = false;
                IDisposable current = Disposable.Empty;
                Action next = null;
                next = () =>
                {
                    if (disposed) return;
                    if (!e.MoveNext())
                    {
                        o.OnCompleted();
                        return;
                    }
                    var step = new SingleAssignment();
                    current = step;
                    step.Disposable = e.Current.Subscribe(Observer<T>(o.OnNext, o.OnError, () =>
                    {
                        step.Dispose();
                        next();
                    }));
                };
                next();
                return Disposable.Create(() =>
                {
                    disposed = true;
                    current.Dispose();
                });
            });
        }

        /// <summary>Waits for every source to complete, then emits one Unit; with no sources, at once.</summary>
        public static IObservable<Unit> WhenAll(this IEnumerable<IObservable<Unit>> sources)
        {
            return Defer(() => WhenAll(sources.ToArray()));
        }

        public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources)
        {
            return Create<Unit>(o =>
            {
                var left = sources.Length;
                var group = new CompositeDisposable();
                if (left == 0)
                {
                    o.OnNext(Unit.Default);
                    o.OnCompleted();
                    return group;
                }
                foreach (var s in sources)
                {
                    group.Add(s.Subscribe(Observer<Unit>(_ => { }, o.OnError, () =>
                    {
                        if (--left > 0) return;
                        o.OnNext(Unit.Default);
                        o.OnCompleted();
                    })));
                }
                return group;
            });
        }

        public static IObservable<TR> CombineLatest<TL, TRight, TR>(this IObservable<TL> left, IObservable<TRight> right, Func<TL, TRight, TR> selector)
        {
            return CombineLatestCore(new[] { left.Box(), right.Box() }, v => selector((TL)v[0], (TRight)v[1]));
        }

        public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, Func<T1, T2, T3, TR> selector)
        {
            return CombineLatestCore(new[] { source1.Box(), source2.Box(), source3.Box() }, v => selector((T1)v[0], (T2)v[1], (T3)v[2]));
        }

        public static IObservable<IList<T>> CombineLatest<T>(params IObservable<T>[] sources)
        {
            return ((IEnumerable<IObservable<T>>)sources).CombineLatest();
        }

        public static IObservable<IList<T>> CombineLatest<T>(this IEnumerable<IObservable<T>> sources)
        {
            return CombineLatestCore(sources.Select(s => s.Box()).ToArray(), v => (IList<T>)v.Cast<T>().ToList());
        }

        static IObservable<object> Box<T>(this IObservable<T> source) { return source.Select(x => (object)x); }

        /// <summary>
        /// The latest value of every source, each time one sends, once all have sent; ends when all
        /// have completed, or when one completes without ever sending.
        /// </summary>
        static IObservable<TR> CombineLatestCore<TR>(IObservable<object>[] sources, Func<object[], TR> selector)
        {
            return Create<TR>(o =>
            {
                var n = sources.Length;
                var values = new object[n];
                var has = new bool[n];
                int hasCount = 0, doneCount = 0;
                var group = new CompositeDisposable();
                if (n == 0)
                {
                    o.OnCompleted();
                    return group;
                }
                for (var i = 0; i < n; i++)
                {
                    var index = i;
                    group.Add(sources[i].Subscribe(Observer<object>(x =>
                    {
                        values[index] = x;
                        if (!has[index])
                        {
                            has[index] = true;
                            hasCount++;
                        }
                        if (hasCount == n && Call(o, () => selector((object[])values.Clone()), out var r)) o.OnNext(r);
                    }, o.OnError, () =>
                    {
                        doneCount++;
                        if (doneCount == n || !has[index]) o.OnCompleted();
                    })));
                }
                return group;
            });
        }

        /// <summary>Pairs the sources' values in order of arrival; ends when one has ended and has nothing queued.</summary>
        public static IObservable<TR> Zip<TL, TRight, TR>(this IObservable<TL> left, IObservable<TRight> right, Func<TL, TRight, TR> selector)
        {
            return Create<TR>(o =>
            {
                var lq = new Queue<TL>();
                var rq = new Queue<TRight>();
                bool lDone = false, rDone = false;
                Action drain = () =>
                {
                    while (lq.Count > 0 && rq.Count > 0)
                    {
                        if (!Call(o, () => selector(lq.Dequeue(), rq.Dequeue()), out var r)) return;
                        o.OnNext(r);
                    }
                    if ((lDone && lq.Count == 0) || (rDone && rq.Count == 0)) o.OnCompleted();
                };
                var group = new CompositeDisposable();
                group.Add(left.Subscribe(Observer<TL>(x => { lq.Enqueue(x); drain(); }, o.OnError, () => { lDone = true; drain(); })));
                group.Add(right.Subscribe(Observer<TRight>(x => { rq.Enqueue(x); drain(); }, o.OnError, () => { rDone = true; drain(); })));
                return group;
            });
        }

        /// <summary>Collects the source's values and emits them as a list each time the boundary sends.</summary>
        public static IObservable<IList<T>> Buffer<T, TBoundary>(this IObservable<T> source, IObservable<TBoundary> boundary)
        {
            return Create<IList<T>>(o =>
            {
                var list = new List<T>();
                var group = new CompositeDisposable();
                group.Add(source.Subscribe(Observer<T>(x => list.Add(x), o.OnError, () =>
                {
                    o.OnNext(list);
                    o.OnCompleted();
                })));
                group.Add(boundary.Subscribe(Observer<TBoundary>(_ =>
                {
                    var full = list;
                    list = new List<T>();
                    o.OnNext(full);
                }, o.OnError, Nop)));
                return group;
            });
        }
    }
}
