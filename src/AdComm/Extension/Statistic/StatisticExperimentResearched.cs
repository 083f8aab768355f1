/*
 * Statistic that counts researched experiments, adding one per experiment-researched event on the
 * message broker until the service's disposables are disposed.
 */
using System;
using UniRx;
using AdComm;

namespace AdComm.Extension.Statistic
{
    public class StatisticExperimentResearched : IStatisticExtension
    {
        public const string Key = "Experiment.Researched.Total";

        private ReactiveProperty<double> value = new ReactiveProperty<double>();

        public void WireData(StatisticService service)
        {
            service.Model.Stats.Add(Key, value);

            MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>().Subscribe(_ =>
            {
                value.Value += 1;
            }).AddTo(service.Disposables);
        }
    }
}
