/*
 * Statistic that totals the resource-surge rewards of researched experiments.
 */
using System;
using UniRx;
using AdComm;

namespace AdComm.Extension.Statistic
{
    //Add's all the research boost per research to stat
    public class StatisticExperimentWarpedTotal : IStatisticExtension
    {
        public const string Key = "Experiment.Researched.WarpedTotal";

        private ReactiveProperty<double> value = new ReactiveProperty<double>();

        public void WireData(StatisticService service)
        {
            service.Model.Stats.Add(Key, value);

            // Each researched event is flattened into its rewards, and only the resource-surge
            // ones add to the stat.
            MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>().SelectMany(e =>
            {
                return e.Experiment.Rewards;
            }).Where(e =>
            {
                return e.Type == ExperimentModel.ERewardType.ResourceSurge;
            }).Subscribe(v =>
            {
                // The reward value is divided by 3600, so a value of 7200 adds 2.
                value.Value += v.Value / 3600d;
            }).AddTo(service.Disposables);
        }
    }
}
