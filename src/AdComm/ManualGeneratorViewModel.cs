/*
 * Tracks the manual generator for the current resource group and relays its completion events and
 * the run-all flag. Wire builds the list of manual generators once, selects the Potato group's
 * generator, and then follows Game.CurrentResourceGroup. On each group change, the other manual
 * generators are kept for the run-all action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using UniRx;

namespace AdComm {
    /// <summary>
    /// Connects Manual Generator data to a rendered window
    /// </summary>
    public class ManualGeneratorViewModel : IDisposable {
        [Inject] public GameController Game;
        [Inject] public GameModel Model;

        private GeneratorModel[] manualGenerators;

        public readonly ReactiveProperty<GeneratorModel> CurrentGenerator = new ReactiveProperty<GeneratorModel>();
        public Subject<GeneratorRunnerService.GeneratorCompleteEvent> OnGeneratorCompleted = new Subject<GeneratorRunnerService.GeneratorCompleteEvent>();
        public ReactiveProperty<bool> RunAllActive = new ReactiveProperty<bool>();

        private List<GeneratorModel> nonActiveGenerators = new List<GeneratorModel>();

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public void Wire() {
            if (manualGenerators == null) {
                // Built only on the first Wire, so later calls reuse the same array.
                manualGenerators = Model.Generators
                    .Where(v => v.GeneratorType == GeneratorData.Type.Manual)
                    .ToArray();
            }

            // Sets the starting generator from the Potato group straight away; the current group,
            // once one is chosen, replaces it below.
            OnResourceChanged(Resources.Get("Potato").Group);

            Game.CurrentResourceGroup
                .Subscribe(OnResourceChanged)
                .AddTo(disposables);

            // The filter reads CurrentGenerator when each event arrives, so it follows later group
            // changes.
            MessageBroker.Default.Receive<GeneratorRunnerService.GeneratorCompleteEvent>()
                .Where(evt => evt.Generator == CurrentGenerator.Value)
                .Subscribe(evt => {
                    OnGeneratorCompleted.OnNext(evt);
                })
                .AddTo(disposables);

            ReplayBroker.Default.Receive<ExperimentRunnerService.RunAllEvent>()
                .Select(evt => evt.enabled)
                .Subscribe(OnRunAllChanged)
                .AddTo(disposables);

        }

        public void Dispose() {
            disposables.Dispose();
        }

        public void OnManualLabourActivated() {
            CurrentGenerator.Value.CurrentState.Value = GeneratorState.Running;
        }

        public void OnRunAllLabourActivated(){
            // Only unlocked generators outside the current group are started; the current one is
            // started by OnManualLabourActivated.
            for (int i = 0; i < nonActiveGenerators.Count; i++){
                if (nonActiveGenerators[i].Unlocked.Value.Has(UnlockState.Unlocked)){
                    nonActiveGenerators[i].CurrentState.Value = GeneratorState.Running;
                }
            }
        }

        public void OnUpgradePurchased(string key){
            var generator = CurrentGenerator.Value;
            // The loop ends only when TotalUpgradeCost.Value, read again on every pass, exceeds
            // the stat. The stat itself is not changed here.
            while (Model.Stats[key].Value >= generator.TotalUpgradeCost.Value)
            {
                CurrentGenerator.Value.UpgradeLevel.Value++;
            }
        }

        private void OnResourceChanged(string resourceGroup) {
            // First throws InvalidOperationException when no manual generator produces a resource
            // in the given group.
            CurrentGenerator.Value = manualGenerators
                .First(i => i.Generate.Resource.Group == resourceGroup);

            // Rebuilt on each group change, so it always excludes the generator just selected.
            nonActiveGenerators = manualGenerators
                .Where(x => x != CurrentGenerator.Value)
                .ToList();
        }

        private void OnRunAllChanged(bool enabled){
            RunAllActive.Value = enabled;
        }
    }
}
