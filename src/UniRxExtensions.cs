using System;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class UniRxExtensions
{
    /// <summary>
    /// Delay for attempt n is 2^n seconds capped at 180: 2, 4, 8 … 128 seconds, then 180 from n = 8
    /// on, since 256 exceeds the cap.
    /// </summary>
    public static readonly Func<int, TimeSpan> DefaultStrategy = n => TimeSpan.FromSeconds (Math.Min (Math.Pow (2, n), 180));

    /// <summary>
    /// Extends observable object to be clickable.
    /// </summary>
    /// <returns>The observable as an observable click as observable.</returns>
    /// <param name="comp">Comp.</param>
    public static IObservable<PointerEventData> OnPointerClickAsObservable (this Component comp)
    {
        // Unity's null check also catches destroyed objects. The empty sequence completes at once
        // without emitting.
        if (comp == null || comp.gameObject == null)
        {
            return Observable.Empty<PointerEventData> ();
        }

        // Reuses an existing trigger, so every subscriber on the object shares one component.
        var pointerObservable = comp.gameObject.GetOrAddComponent<ObservablePointerClickTrigger> ();
        return pointerObservable.OnPointerClickAsObservable ();
    }

    /// <summary>
    /// Extends observable component to be clickable.
    /// </summary>
    /// <returns>The observable as an observable click as observable.</returns>
    /// <param name="go">Go.</param>
    public static IObservable<PointerEventData> OnPointerClickAsObservable (this GameObject go)
    {
        if (go == null)
        {
            return Observable.Empty<PointerEventData> ();
        }

        var pointerObservable = go.GetOrAddComponent<ObservablePointerClickTrigger> ();
        return pointerObservable.OnPointerClickAsObservable ();
    }

    /// <summary>
    /// Subscribes the text to the given observable string
    /// </summary>
    /// <returns>The to text.</returns>
    /// <param name="source">The observable sequence whose text needs to be updated</param>
    /// <param name="text">The text to use</param>
    public static IDisposable SubscribeToText (this IObservable<string> source, TMP_Text text)
    {
        // Unity objects must be changed from the main thread, so the source should emit there.
        return source.Subscribe (x => text.text = x);
    }

    /// <summary>
    /// Subscribes the text to the given observable.
    /// </summary>
    /// <returns>The to text.</returns>
    /// <param name="source">The observable source whose value needs to be used for updating the text</param>
    /// <param name="text">The text to use</param>
    public static IDisposable SubscribeToText<T> (this IObservable<T> source, TMP_Text text)
    {
        // A null item makes ToString throw inside the subscriber.
        return source.Subscribe (x => text.text = x.ToString ());
    }

    /// <summary>
    /// Subscribes the text to the given observable
    /// </summary>
    /// <returns>The to text.</returns>
    /// <param name="source">The observable sequence whose value needs to be used for updating the text</param>
    /// <param name="text">The text to use</param>
    /// <param name="selector">Selector to transform the source to string</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static IDisposable SubscribeToText<T> (this IObservable<T> source, TMP_Text text, Func<T, string> selector)
    {
        return source.Subscribe (x => text.text = selector (x));
    }

    /// <summary>
    /// Subscribes the image's sprite to the given observable string
    /// </summary>
    /// <returns>The to image.</returns>
    /// <param name="source">The observable sequence whose sprite needs to be updated</param>
    /// <param name="img">The image to use</param>
    public static IDisposable SubscribeToImage (this IObservable<Sprite> source, Image img)
    {
        return source.Subscribe (x => img.sprite = x);
    }

    /// <summary>
    /// Subscribes the image's sprite to the given observable string
    /// </summary>
    /// <returns>The to image.</returns>
    /// <param name="source">The observable sequence whose value needs to be used for updating the sprite</param>
    /// <param name="img">The image to use</param>
    /// <param name="selector">Selector to transform the source to a sprite</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static IDisposable SubscribeToImage<T> (this IObservable<T> source, Image img, Func<T, Sprite> selector)
    {
        return source.Subscribe (x => img.sprite = selector (x));
    }

    /// <summary>
    /// Debug logging of the observable.
    /// </summary>
    /// <returns>The log.</returns>
    /// <param name="source">Source sequence.</param>
    /// <param name="id">Debug identifier for the source sequence.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static IObservable<T> DebugLog<T> (this IObservable<T> source, string id)
    {
        // Create defers the work, so each subscriber logs "Subscribed" and makes its own
        // subscription to source.
        return Observable.Create<T> (observer =>
            {
                Debug.LogFormat ("[{0}] Subscribed", id);
                return source.Subscribe (observer);
            })
            .Do (onNext =>
                {
                    Debug.LogFormat ("[{0}] OnNext: [{1}]", id, onNext);
                },
                onError =>
                {
                    // Only the message is logged, not the stack trace. The error still propagates
                    // downstream.
                    Debug.LogFormat ("[{0}] OnError: [{1}]", id, onError.Message);
                },
                () =>
                {
                    Debug.LogFormat ("[{0}] OnComplete", id);
                });
    }

    /// <summary>
    /// Debug logging of the observable.
    /// </summary>
    /// <returns>The log.</returns>
    /// <param name="source">Source sequence.</param>
    /// <param name="id">Debug identifier for the source sequence.</param>
    /// <param name="selector">Value selector for the On Next event of the source.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static IObservable<T> DebugLog<T> (this IObservable<T> source, string id, Func<T, string> selector)
    {
        return Observable.Create<T> (observer =>
            {
                Debug.LogFormat ("[{0}] Subscribed", id);
                return source.Subscribe (observer);
            })
            .Do (onNext =>
                {
                    Debug.LogFormat ("[{0}] OnNext: [{1}]", id, selector (onNext));
                },
                onError =>
                {
                    Debug.LogFormat ("[{0}] OnError: [{1}]", id, onError.Message);
                },
                () =>
                {
                    Debug.LogFormat ("[{0}] OnComplete", id);
                });
    }

    /// <summary>
    /// Debug logging of the observable.
    /// </summary>
    /// <returns>The log.</returns>
    /// <param name="source">Source sequence.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static IObservable<T> DebugLog<T> (this IObservable<T> source)
    {
        return Observable.Create<T> (observer =>
            {
                Debug.Log ("Subscribed");
                return source.Subscribe (observer);
            })
            .Do (onNext =>
                {
                    Debug.LogFormat ("OnNext: [{0}]", onNext);
                },
                onError =>
                {
                    Debug.LogFormat ("OnError: [{0}]", onError.Message);
                },
                () =>
                {
                    Debug.Log ("OnComplete");
                });
    }

    /// <summary>
    /// Debug logging of the observable.
    /// </summary>
    /// <returns>The log.</returns>
    /// <param name="source">Source sequence.</param>
    /// <param name="selector">Value selector for the On Next event of the source.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static IObservable<T> DebugLog<T> (this IObservable<T> source, Func<T, string> selector)
    {
        return Observable.Create<T> (observer =>
            {
                Debug.Log ("Subscribed");
                return source.Subscribe (observer);
            })
            .Do (onNext =>
                {
                    Debug.LogFormat ("OnNext: [{0}]", selector (onNext));
                },
                onError =>
                {
                    Debug.LogFormat ("OnError: [{0}]", onError.Message);
                },
                () =>
                {
                    Debug.LogFormat ("OnComplete");
                });
    }

    /// <summary>
    /// Debug logging of the observable.
    /// </summary>
    /// <returns>The log.</returns>
    /// <param name="source">Source sequence.</param>
    /// <param name="logger">Logger to use.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static IObservable<T> DebugLog<T> (this IObservable<T> source, Platforms.Logger.Logger logger)
    {
        // The subscription goes to Unity's Debug log, while items, errors and completion go to
        // logger.
        return Observable.Create<T> (observer =>
            {
                Debug.Log ("Subscribed");
                return source.Subscribe (observer);
            })
            .Do (onNext =>
                {
                    logger.Debug ("OnNext: [{0}]", onNext);
                },
                onError =>
                {
                    logger.Error ("OnError: [{0}]", onError.Message);
                },
                () =>
                {
                    logger.Debug ("OnComplete");
                });
    }

    public static IObservable<T> DebugLog<T> (this IObservable<T> source, string id, Platforms.Logger.Logger logger)
    {
        return Observable.Create<T> (observer =>
            {
                Debug.LogFormat ("[{0}] Subscribed", id);
                return source.Subscribe (observer);
            })
            .Do (onNext =>
                {
                    logger.Debug ("[{0}] OnNext: [{1}]", id, onNext);
                },
                onError =>
                {
                    logger.Error ("[{0}] OnError: [{1}]", id, onError.Message);
                },
                () =>
                {
                    logger.Debug ("[{0}] OnComplete", id);
                });
    }

    /// <summary>
    /// Maps item type as string.
    /// </summary>
    /// <returns>The string.</returns>
    /// <param name="source">Observable source.</param>
    /// <typeparam name="T">Source observable type.</typeparam>
    public static IObservable<string> SelectString<T> (this IObservable<T> source)
    {
        return source.Select (v => v.ToString ());
    }

    /// <summary>
    /// Maps item type as string.
    /// </summary>
    /// <returns>The string.</returns>
    /// <param name="source">Observable source.</param>
    /// <param name="selector">Selector to customize the output string.</param>
    /// <typeparam name="T">Source observable type.</typeparam>
    public static IObservable<string> SelectString<T> (this IObservable<T> source, Func<T, string> selector)
    {
        return source.Select (selector);
    }

    /// <summary>
    /// Apply operator to the source observable to drain its value.
    /// </summary>
    /// <returns>The drain.</returns>
    /// <param name="source">Source.</param>
    /// <param name="selector">Selector to compose the observable at drain time.</param>
    /// <typeparam name="TSource">Source observable type.</typeparam>
    /// <typeparam name="TOut">Observable after applying the selector.</typeparam>
    public static IObservable<TOut> Drain<TSource, TOut> (this IObservable<TSource> source, Func<TSource, IObservable<TOut>> selector)
    {
        // Defer gives every subscription its own queue, so separate subscribers do not wait on
        // each other.
        return Observable.Defer (() =>
        {
            // Starts with one token, so the first source item passes at once.
            var queue = new BehaviorSubject<Unit> (new Unit ());

            // Zip pairs each item with a token. A new token is issued only when the previous inner
            // sequence completes, so inner sequences run one at a time in source order, and later
            // items wait inside Zip. An inner sequence that never completes holds back every later
            // item.
            return source
                .Zip<TSource, Unit, TSource> (queue, (v, q) => v)
                .SelectMany (v => selector (v)
                    .Do (_ => { }, () => { queue.OnNext (new Unit ()); }));
        });
    }

    /// <summary>
    /// Retries with exponential back off strategy depending on the the given number of retries.
    /// </summary>
    /// <returns>The with exponential back off.</returns>
    /// <param name="this">Source observable.</param>
    /// <param name="retryCount">Retry count. If less than 0, uses Rx's retry.</param>
    /// <param name="strategy">Back off strategy. Default level is multiplying the delay by 2 every retry, with a max limit of 180s.</param>
    /// <param name="retryOnError">Predicate for specifying retry hooks.</param>
    /// <param name="scheduler">Scheduler.</param>
    /// <typeparam name="T">Source observable.</typeparam>
    public static IObservable<T> RetryWithBackoff<T> (
        this IObservable<T> @this,
        int retryCount = -1,
        Func<int, TimeSpan> strategy = null,
        Func<Exception, bool> retryOnError = null,
        IScheduler scheduler = null)
    {
        strategy = strategy ?? DefaultStrategy;
        scheduler = scheduler ?? Scheduler.DefaultSchedulers.TimeBasedOperations;
        retryOnError = retryOnError ?? (e => true);

        // attempt lives inside the outer Defer, so each subscriber of the returned sequence
        // counts its own attempts from zero.
        return Observable.Defer (() =>
        {
            var attempt = 0;
            // The first subscription is immediate. The next one waits strategy(1) = 2 s, then
            // strategy(2) = 4 s, and so on; strategy(0) is never used. Items are wrapped as
            // notifications. Errors rejected by retryOnError become an OnError notification, which
            // Retry does not see. Accepted errors are rethrown so that Retry subscribes again.
            var ret = Observable.Defer (() => (attempt++ == 0 ? @this : @this.DelaySubscription (strategy (attempt - 1), scheduler))
                    .Select (Notification.CreateOnNext<T>)
                    .Catch ((Exception ex) => (!retryOnError (ex)) ? Observable.Return (Notification.CreateOnError<T> (ex)) : Observable.Throw<Notification<T>> (ex)));

            // A negative count retries without limit for every error that retryOnError accepts.
            if (retryCount >= 0)
            {
                ret = ret.Retry (retryCount);
            }
            else
            {
                ret = ret.Retry ();
            }

            // Unwraps the notifications. A wrapped error ends the output with that exception.
            return ret.Dematerialize ();
        });
    }

    /// <summary>
    /// Assign the latest values of this observable to the destination reactive property.  The assignment will only
    /// happen when the value changes.
    /// </summary>
    /// <param name="source">Source.</param>
    /// <param name="destination">Destination.</param>
    /// <typeparam name="T">Value type of the source and the destination sequences.</typeparam>
    public static IDisposable SubscribeToProperty<T> (this IObservable<T> source, ReactiveProperty<T> destination)
    {
        // ReactiveProperty notifies its own subscribers only when the new value differs from the
        // current one.
        return source.Subscribe (v => destination.Value = v);
    }

    /// <summary>
    /// Takes the until.
    /// </summary>
    /// <returns>The until.</returns>
    /// <param name="source">Source.</param>
    /// <param name="predicate">Predicate.</param>
    /// <typeparam name="TSource">Source object type.</typeparam>
    public static IObservable<TSource> TakeUntil<TSource>(this IObservable<TSource> source, Func<TSource, bool> predicate)
    {
        // Inclusive: the item that satisfies predicate is emitted before completion. The source's
        // errors and completion are forwarded.
        return Observable.Create<TSource> (o =>
        {
            return source.Subscribe (x =>
            {
                o.OnNext (x);
                if (predicate (x))
                {
                    o.OnCompleted ();
                }
            }, o.OnError, o.OnCompleted);
        });
    }
}
