/*
 * For every resource in the model, adds up each increase in that resource's amount and ignores
 * decreases.
 */
using System;
using UniRx;
using static AdComm.Resources;

namespace AdComm.Extension.Statistic
{
    //HACK : Currently is counting all generators even the ones not owned by the player
    public class StatisticGeneratorEarnedTotal : IStatisticExtension
    {
        public const string Key = "Generator.{0}.Earned.Total";

        public void WireData(StatisticService service)
        {
            foreach(ResourceModel resource in service.Model.Resources.Keys)
            {
                // The key is formatted from the resource model itself, so its text is whatever
                // that object's ToString gives.
                var key = string.Format(Key, resource);
                var value = new ReactiveProperty<double>();

                service.Model.Stats.Add(key, value);

                var amount = service.Model.Resources[resource];
                // Pairwise pairs each amount with the one before it. For example, 10 to 25 adds
                // 15, while 25 to 5 adds nothing.
                amount.Pairwise().Where(v =>
                {
                    return v.Current > v.Previous;
                }).Subscribe(v =>
                {
                    value.Value += v.Current - v.Previous;
                }).AddTo(service.Disposables);
            }
        }
    }
}
