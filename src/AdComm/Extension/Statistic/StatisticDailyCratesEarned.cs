/*
 * Statistic that tracks the sum of every capsule's daily drop count.
 */
using System.Linq;
using UniRx;

namespace AdComm.Extension.Statistic
{
    public class StatisticDailyCratesEarned : IStatisticExtension
    {
        public const string Key = "Crate.Drops.Daily";

        private ReactiveProperty<double> value = new ReactiveProperty<double>();

        public void WireData(StatisticService service)
        {
            service.Model.Stats.Add(Key, value);

            // CombineLatest re-sums all counts whenever any one changes; for example, counts of 2,
            // 0 and 3 give 5.
            service.Model.Capsules.Values.Select(v => v.DailyDropCount.AsObservable()).CombineLatest()
                    .Subscribe(v => 
                    {
                        value.Value = v.Sum();
                    }).AddTo(service.Disposables);
        }
    }
}
