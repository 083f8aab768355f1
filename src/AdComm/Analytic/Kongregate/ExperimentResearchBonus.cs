/*
 * Turns each researched-experiment message from the MessageBroker into a Kongregate "play_buff"
 * event, the same event name UnlockClaimed uses, told apart by the "source" field. WireData must
 * run first: it stores the service that OnExperimentResearched sends through and ties the
 * subscription to the service's disposables.
 */
using Platforms;
using UniRx;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace AdComm.Analytic.Kongregate
{
    public class ExperimentResearchBonus : IKongregateAnalyticExtension
    {
        private const string KEY = "play_buff";

        private KongregateAnalyticService service;

        public void WireData(KongregateAnalyticService service)
        {
            this.service = service;
            MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>()
                                 .Subscribe(OnExperimentResearched)
                                 .AddTo(service.Disposables);
        }

        private void OnExperimentResearched(ExperimentItemViewModel.ExperimentResearchedEvent evt)
        {
            var body = new Dict();

            // Only the first entry of the experiment's description is reported.
            body["description"] = evt.Experiment.Description[0];
            body["source"] = "experiment";

            // Finite upgrades
            if (evt.Experiment.Lifespan == ExperimentModel.ELifespan.Timed) // Timed is the finite lifespan, called LifespanValue.Finite here before
            {
                // The lifetime is cast to int, so any fractional part is dropped; for example, 3.9
                // is sent as 3.
                body["duration"] = (int) evt.Experiment.Lifetime;
            }
            else if (evt.Experiment.Currency == "SC")
            {
                // Non-timed experiments paid in "SC" report 1; any other experiment sends no
                // "duration" key at all.
                body["duration"] = 1;
            }

            service.SendEvent(KEY, body);
        }
    }
}
