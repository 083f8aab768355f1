/*
 * Statistic that counts researched experiments of the Industry type, adding one for each matching
 * experiment-researched event on the message broker.
 */
using System;
using UniRx;
using AdComm;

namespace AdComm.Extension.Statistic
{
    public class StatisticIndustryExperimentResearched : IStatisticExtension
    {
        public const string Key = "Experiment.Industry.Researched.Total";

        private ReactiveProperty<double> value = new ReactiveProperty<double>();

        public void WireData(StatisticService service)
        {
            service.Model.Stats.Add(Key, value);

            MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>().Where(e =>
            {
                // Experiments of other types pass through without changing the count.
                return e.Experiment.Type == ExperimentModel.EType.Industry;
            }).Subscribe(_ =>
            {
                value.Value += 1;
            }).AddTo(service.Disposables);
        }
    }
}
