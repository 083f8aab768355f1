using System;
using UniRx;
using AdComm;

namespace AdComm.Extension.Statistic
{
    public class StatisticGameTimePlayedActive : IStatisticExtension
    {
        public const string Key = "Game.TimePlayed.Active";

        private ReactiveProperty<double> value = new ReactiveProperty<double>();

        public void WireData(StatisticService service)
        {
            service.Model.Stats.Add(Key, value);

            // ReplayBroker also delivers game-started events published before wiring. Only the
            // first starts the count, and its timer subscription goes to service.Disposables.
            ReplayBroker.Default.Receive<GameController.GameStartedEvent>().Take(1).Subscribe(_ =>
            {
                OnGameStarted(service.Timer).AddTo(service.Disposables);
            }).AddTo(service.Disposables);
        }

        private IDisposable OnGameStarted(IObservable<TimeSpan> timer)
        {
            return timer.Subscribe(v =>
            {
                value.Value += v.TotalSeconds;
            });
        }
    }
}
