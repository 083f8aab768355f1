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

            // ReplayBroker also delivers game-started events published before wiring. Each event
            // adds another timer subscription, and these are not added to service.Disposables.
            ReplayBroker.Default.Receive<GameController.GameStartedEvent>().Subscribe(_ =>
            {
                OnGameStarted(service.Timer);
            }).AddTo(service.Disposables);
        }

        private void OnGameStarted(IObservable<TimeSpan> timer)
        {
            timer.Subscribe(v =>
            {
                value.Value += v.TotalSeconds;
            });
        }
    }
}
