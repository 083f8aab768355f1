/*
 * Statistic that adds up total play time in seconds from every tick of the service timer.
 */
using System;
using UniRx;
using AdComm;

namespace AdComm.Extension.Statistic
{
    public class StatisticGameTimePlayedTotal : IStatisticExtension
    {
        public const string Key = "Game.TimePlayed.Total";

        private ReactiveProperty<double> value = new ReactiveProperty<double>();

        public void WireData(StatisticService service)
        {
            service.Model.Stats.Add(Key, value);

            // Each emitted span is added as seconds; for example, spans of 1.5 s and 0.5 s add 2.
            service.Timer.Subscribe(v =>
            {
                value.Value += v.TotalSeconds;
            }).AddTo(service.Disposables);
        }
    }
}
