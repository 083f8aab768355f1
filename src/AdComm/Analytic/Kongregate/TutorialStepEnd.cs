/*
 * Sends Kongregate "tutorial_step_ends" events for tutorial messages whose status is Checkpoint or
 * Complete; WireData filters out every other status.
 */
using UniRx;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace AdComm.Analytic.Kongregate
{
    public class TutorialStepEnd : IKongregateAnalyticExtension
    {
        private const string KEY = "tutorial_step_ends";

        private KongregateAnalyticService service;

        public void WireData(KongregateAnalyticService service)
        {
            this.service = service;
            MessageBroker.Default.Receive<TutorialStartController.TutorialEvent>()
                .Where(evt => evt.Status == TutorialStartController.TutorialEvent.EventStatus.Checkpoint
                        || evt.Status == TutorialStartController.TutorialEvent.EventStatus.Complete)
                .Subscribe(OnTutorialCheckpointEvent)
                .AddTo(service.Disposables);
        }

        private void OnTutorialCheckpointEvent(TutorialStartController.TutorialEvent evt)
        {
            // A Complete message replaces its own description with "Complete" and sets is_final to
            // true. A Checkpoint message sends its own description with is_final false; both send
            // their step number.
            var isFinal = evt.Status == TutorialStartController.TutorialEvent.EventStatus.Complete;
            var body = new Dict
            {
                {"tutorial_type", evt.TutorialId},
                {"description", isFinal ? "Complete" : evt.Description},
                {"step_number", evt.Step},
                {"is_final", isFinal}
            };

            service.SendEvent(KEY, body);
        }
    }
}
