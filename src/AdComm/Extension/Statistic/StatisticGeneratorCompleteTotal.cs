/*
 * Tracks, for each generator, the total yield of its completed runs. One stat is created per
 * generator in the model, keyed by its id. Each completion event then adds its TotalYield to that
 * generator's stat.
 */
using System;
using UniRx;
using static AdComm.Resources;
using System.Collections.Generic;

namespace AdComm.Extension.Statistic
{
    public class StatisticGeneratorCompleteTotal : IStatisticExtension
    {
        public const string Key = "Generator.{0}.Complete.Total";

        private Dictionary<string, string> Map = new Dictionary<string, string>();

        public void WireData(StatisticService service)
        {
            foreach(GeneratorModel generator in service.Model.Generators)
            {
                // For example, id "x" gives the key Generator.x.Complete.Total.
                var key = string.Format(Key, generator.Id);
                var value = new ReactiveProperty<double>();

                service.Model.Stats.Add(key, value);
                // Map keeps the stat key for each generator id so the event handler can find it.
                Map[generator.Id] = key;
            }

            MessageBroker.Default.Receive<GeneratorRunnerService.GeneratorCompleteEvent>()
                        .Subscribe(evt =>
                        {
                            // Only generators present when WireData ran have an entry in Map.
                            service.Model.Stats[this.Map[evt.Generator.Id]].Value += evt.TotalYield;
                        }).AddTo(service.Disposables);
        }
    }
}
