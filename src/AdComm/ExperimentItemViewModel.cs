using System;
using Adic;
using AdComm.Command;
using Platforms;
using UniRx;

namespace AdComm {
    /// <summary>
    /// Connects Experiment Data to a rendered window
    /// </summary>
    public class ExperimentItemViewModel : IDisposable {
        [Inject] public GameModel GameModel;
        [Inject] public ExperimentRunnerService ExperimentRunner;
        [Inject] public PlayFabWrapper PlayFab;
        [Inject] public IPlatformStore PlatformStore;

        [Inject] private ICommandDispatcher dispatcher;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        // Events
        public readonly Subject<ExperimentModel> ResearchComplete = new Subject<ExperimentModel>();
        public struct ExperimentResearchedEvent {
            public ExperimentModel Experiment;
        }

        // Virtual Property
        public ExperimentModel Experiment { get; private set; }
        public readonly ReplaySubject<ExperimentModel> DataWired = new ReplaySubject<ExperimentModel>(1);

        public ExperimentItemViewModel() {
            // Keeps Experiment in step with the latest wired model so Research uses the current
            // one.
            DataWired.Subscribe(experiment => {
                Experiment = experiment;
            });
        }

        /// <summary>
        /// Wires this.Experiment with data, based on its ID
        /// </summary>
        /// 
        /// <param name="experimentId">id of ExperimentModel</param>
        public void WireData(string experimentId) {
            // Find returns null for an unknown id, and that null is wired as is.
            var data = GameModel.Experiments.Find(v => v.Id == experimentId);
            WireData(data);
        }

        /// <summary>
        /// Connects this Experiment Model data to our Item's associated Experiment Data.
        /// </summary>
        /// 
        /// <param name="experiment"></param>
        public void WireData(ExperimentModel experiment) {
            DataWired.OnNext(experiment);
        }

        public void Research() {
            // Soft currency is deducted locally and completes at once; there is no balance check
            // here.
            if (Experiment.Currency == "SC") {
                GameModel.Resources[Resources.GetByCurrency(Experiment.Currency)].Value -= Experiment.Cost;
                OnResearchComplete();
            } else {
                // dispatch to buy
                void OnPurchased(PurchaseEvent evt) {
                    OnResearchComplete();
                }

                // Purchase failures are ignored; the caller gets no signal.
                void OnError(PurchaseEvent evt) {
                }
                dispatcher.Dispatch<PlayFabVirtualCurrencyPurchaseCommand>(Experiment.Id, Experiment.Currency, (Action<PurchaseEvent>) OnPurchased, (Action<PurchaseEvent>) OnError);
            }
        }

        public void Dispose() {
            disposables.Dispose();
        }

        private void OnResearchComplete() {
            // Starts the researched experiment with a quantity of 1 before announcing it. It is
            // read first: starting it re-sorts the research list, which can re-wire this view model.
            var experiment = Experiment;
            ExperimentRunner.WireExperiment(experiment, 1);
            MessageBroker.Default.Publish(new ExperimentResearchedEvent {
                Experiment = experiment,
            });
            ResearchComplete.OnNext(experiment);
        }
    }
}
