/*
 * Reports each medal unlock from the MessageBroker as a Kongregate "task_completes" event. The
 * medal's name is the task id, and its unlock-condition descriptions are joined into one string
 * for the description.
 */
using System.Text;
using UniRx;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace AdComm.Analytic.Kongregate
{
    public class MedalUnlocked : IKongregateAnalyticExtension
    {
        private const string KEY = "task_completes";

        private KongregateAnalyticService service;

        public void WireData(KongregateAnalyticService service)
        {
            this.service = service;
            MessageBroker.Default.Receive<MedalService.UnlockEvent>()
                                 .Subscribe(OnMedalUnlocked)
                                 .AddTo(service.Disposables);
        }

        private void OnMedalUnlocked(MedalService.UnlockEvent evt)
        {
            var sb = new StringBuilder();
            // The separator starts empty and becomes ", " after the first item, so there is no
            // leading comma: conditions "A" and "B" give "A, B", and a medal with no conditions
            // sends an empty string.
            var sep = string.Empty;
            for (int i = 0; i < evt.Medal.UnlockConditions.Length; i++)
            {
                sb.Append(sep)
                  .Append(evt.Medal.UnlockConditions[i].Description);
                sep = ", ";
            }

            var body = new Dict
            {
                {"task_id", evt.Medal.Name},
                {"task_type", "medal"},
                {"task_description", sb.ToString()}
            };

            service.SendEvent(KEY, body);
        }
    }
}
