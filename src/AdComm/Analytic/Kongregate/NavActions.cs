/*
 * Forwards navigation messages from the MessageBroker as Kongregate "nav_actions" events. A
 * message marked Unique is sent at most once per element name, tracked by a flag kept in the game
 * model's Flags.
 */
using Platforms;
using UniRx;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace AdComm.Analytic.Kongregate
{
    public class NavActions : IKongregateAnalyticExtension
    {
        private const string KEY = "nav_actions";
        private const string FLAG_KEY_FORMAT = "Kongralitic-Nav-{0}";

        private KongregateAnalyticService service;

        public void WireData(KongregateAnalyticService service)
        {
            this.service = service;

            MessageBroker.Default.Receive<NavigationActionEvent>()
                .Subscribe(OnNavigationEvent)
                .AddTo(service.Disposables);
        }

        private void OnNavigationEvent(NavigationActionEvent evt)
        {
            if (evt.Unique)
            {
                // Each element name gets its own flag key, for example "Shop" gives
                // "Kongralitic-Nav-Shop".
                var key = string.Format(FLAG_KEY_FORMAT, evt.ElementName);
                if (service.Model.Flags.TryGetValue(key) == GameModel.FLAG_ON)
                {
                    return;
                }

                // The flag is set before sending, so every later Unique message for the same
                // element returns early above.
                service.Model.Flags[key] = GameModel.FLAG_ON;
            }

            var body = new Dict
            {
                {"origin", evt.Origin},
                {"nav_element_name", evt.ElementName},
                {"result", evt.Result}
            };

            service.SendEvent(KEY, body);
        }
    }

    /// <summary>
    /// Message payload read by NavActions. Origin, ElementName and Result are copied into the event
    /// body, and Unique asks for once-only reporting per ElementName.
    /// </summary>
    public class NavigationActionEvent
    {
        public string Origin;
        public string ElementName;
        public string Result;

        public bool Unique;
    }
}
