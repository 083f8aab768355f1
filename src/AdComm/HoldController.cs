/*
 * Waits until every pending hold has been released and reports how long each one lasted.
 * MonitorHolds listens for HoldReleaseEvent: a Hold records its start time under its key, and a
 * Release logs the elapsed time and removes the key. The returned observable's coroutine adds its
 * own "minimum-pause" hold, released after minimumPause seconds. It then polls each frame until no
 * holds remain and emits the summary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UniRx;
using UnityEngine;

namespace AdComm
{
    public class HoldController : IDisposable
    {
        public struct HoldReleaseEvent
        {
            public enum Type { Hold, Release };

            public string Key;
            public Type EventType;

            public HoldReleaseEvent(string key, Type eventType)
            {
                Key = key;
                EventType = eventType;
            }

            public override string ToString()
            {
                return string.Format("Key=[{0}], EventType=[{1}]", Key, EventType);
            }

        }

        /// <summary>
        /// Seconds the built-in hold stays open, so the wait lasts at least 0.1 s.
        /// </summary>
        private float minimumPause = 0.1f;
        private Dictionary<string, float> pendingEvents = new Dictionary<string, float>();
        private StringBuilder pendingEventsSummary = new StringBuilder();
        private CompositeDisposable disposables = new CompositeDisposable();

        public HoldController()
        {
            
        }

        public IObservable<string> MonitorHolds()
        {
            disposables.Add(MessageBroker.Default.Receive<HoldReleaseEvent>().Subscribe(e =>
            {
                if (e.EventType == HoldReleaseEvent.Type.Hold)
                {
                    pendingEvents.TryAddValue(e.Key, Time.time);
                }
                else
                {
                    // A release with no matching hold is ignored.
                    if (!pendingEvents.ContainsKey(e.Key))
                        return;

                    // One line per key; a hold released 0.25 s after it started logs its key with
                    // 0.25.
                    pendingEventsSummary.AppendFormat("\t[{0}] - [{1}]\n", e.Key, Time.time - pendingEvents[e.Key]);
                    pendingEvents.Remove(e.Key);
                }
            }));

            return Observable.FromCoroutine<string>((observer) => Start(observer));
        }

        public void Dispose()
        {
            disposables.Dispose();
        }

        private IEnumerator Start(IObserver<string> observer)
        {
            // The MessageBroker delivers synchronously, so this hold is already pending when the
            // loop below checks the count.
            MessageBroker.Default.Publish(new HoldReleaseEvent("minimum-pause", HoldReleaseEvent.Type.Hold));
            disposables.Add(Observable.Timer(TimeSpan.FromSeconds(minimumPause))
                .Subscribe(_ => MessageBroker.Default.Publish(new HoldReleaseEvent("minimum-pause", HoldReleaseEvent.Type.Release))));

            while (pendingEvents.Count > 0)
            {
                yield return null;
            }

            observer.OnNext(pendingEventsSummary.ToString());
            observer.OnCompleted();
        }

    }

}
