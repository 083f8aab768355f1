/*
 * Shows a modal that refunds and clears running science experiments. Start finds the configured
 * experiment, binds it to an item view and subscribes to its ResearchComplete. It shows the
 * pending refund as the summed cost of active non-ad experiments paid in SC. When research
 * completes, each listed experiment's bonus is removed and the matching costs are credited to the
 * SC resource. A celebration modal is then shown and a reset event is published before the modal
 * closes itself.
 */
using Adic;
using Adic.Container;
using System;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm {
    public class ExperimentResetModal : ModalBase {
        [Inject] private IInjectionContainer container;
        [Inject] private GameModel gameModel;
        [Inject] private ExperimentRunnerService experimentRunnerService;

        [SerializeField]
        private string experimentId;
        [SerializeField]
        private ExperimentItemView go_ExperimentView;
        [SerializeField]
        private TMP_Text txt_PendingReimbursement;
        [SerializeField]
        private Button btn_Research;
        [SerializeField]
        private Button btn_Close;

        private ExperimentModel[] experimentsToReset;

        // Use this for initialization
        void Start () {
            this.Inject();

            btn_Close.onClick.AsObservable().Subscribe(CloseModal);

            var experiment = gameModel.Experiments.FirstOrDefault(exp => exp.Id == experimentId);

            // A wrong experiment id logs an error and destroys the modal before anything is bound.
            if(experiment == null) {
                Debug.LogErrorFormat("Unable to find reset experiment [{0}]", experimentId);
                Destroy(gameObject);
                return;
            }

            var viewModel = container.Resolve<ExperimentItemViewModel>();

            viewModel.WireData(experiment);

            viewModel.ResearchComplete.Subscribe(OnResetExperiments).AddTo(gameObject);
            go_ExperimentView.SetViewModel(viewModel);
            // Captured once in Start; the refund later uses this list, not the experiments running
            // when research completes.
            experimentsToReset = experimentRunnerService.ActiveExperimentsList.Where( e => e.Type != ExperimentModel.EType.Ad && e.Currency == "SC").ToArray();
            txt_PendingReimbursement.text = NumberFormat.Convert(experimentsToReset.Sum(e => e.Cost));

            // With nothing to refund, the research button cannot be pressed.
            if(experimentsToReset.Length == 0) {
                btn_Research.interactable = false;
            }
        }

        private void OnResetExperiments(ExperimentModel experimentModel)
        {
            Resources.ResourceModel scResource = Resources.GetByCurrency("SC");
            double refund = 0;

            foreach(ExperimentModel experiment in experimentsToReset) {
                experimentRunnerService.RemoveExperimentBonus(experiment, experiment.ActiveCount);
                if (experiment.Currency == scResource.CurrencyCode) {
                    // Example: listed SC experiments costing 3 and 5 give a refund of 8, which is
                    // added to the SC resource in one step.
                    refund += experiment.Cost;
                }
            }

            gameModel.Resources[scResource].Value += refund;

            navService.CreateModal<ScienceCelebrationModal>("Prefabs/Modals/ScienceCelebrationModal", new object[0])
                .Setup(Resources.GetByCurrency("SC"), refund, "experiments_reset");
            MessageBroker.Default.Publish(new ResetExperimentsEvent());

            // The flag makes the recovery experiment's price change run only on a reset while the
            // flag is absent.
            if (!gameModel.Flags.ContainsKey("EXPERIMENT_RESET_PURCHASED"))
            {
                gameModel.Flags.Add("EXPERIMENT_RESET_PURCHASED", (byte)1);

                // Reset & Recover experiment should be more expensive than normal
                var recoveryExperiment = gameModel.Experiments.FirstOrDefault(exp => exp.Id == "EX157");
                if (recoveryExperiment != null)
                {
                    recoveryExperiment.Cost = 10.0d;
                }
            }
            
            // Closing through the button's click reuses the CloseModal subscription made in Start.
            btn_Close.onClick.Invoke();
        }
    }

    /// <summary>
    /// Carries no data; subscribers react to the reset itself.
    /// </summary>
    public class ResetExperimentsEvent {

    }
}
