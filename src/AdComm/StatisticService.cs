/*
 * Hands the game model, the standard timer and a shared disposable bag to statistic extensions.
 * Init passes the service to each injected extension so it can wire its own subscriptions, and
 * Dispose disposes the shared bag.
 */
using Adic;
using AdComm.Extension.Statistic;
using System;
using UniRx;

namespace AdComm {
    public class StatisticService : IDisposable {
        [Inject] public GameModel Model;

        [Inject(AdComm.TimerService.Timer.Standard)] public IObservable<TimeSpan> Timer;

        [Inject] public IStatisticExtension[] Statistics;

        public CompositeDisposable Disposables = new CompositeDisposable();

        /// <summary>
        /// Must run after injection, since it reads the injected Statistics array.
        /// </summary>
        public void Init() {
            for(var i = 0; i < Statistics.Length; i++)
                Statistics[i].WireData(this);
        }

        public void Dispose() {
            Disposables.Dispose();
        }
    }
}
