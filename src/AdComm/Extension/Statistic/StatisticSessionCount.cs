/*
 * Statistic that counts sessions by adding one for every game-started event.
 */
using System;
using UniRx;
using AdComm;

namespace AdComm.Extension.Statistic
{
    public class StatisticSessionCount : IStatisticExtension
    {
        public const string Key = "Game.Sessions.Total";

        private ReactiveProperty<double> value = new ReactiveProperty<double>();

        public void WireData(StatisticService service)
        {
            service.Model.Stats.Add(Key, value);

            // There is no Take(1) here, so every game-started event received adds one.
            ReplayBroker.Default.Receive<GameController.GameStartedEvent>().Subscribe(_ =>
            {
                value.Value += 1;
            }).AddTo(service.Disposables);
        }
    }
}
