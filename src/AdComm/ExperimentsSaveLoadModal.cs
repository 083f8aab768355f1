/*
 * Sets up a modal whose pending-reimbursement text is the summed cost of active non-ad experiments
 * paid in SC. Its research button is disabled when there are none, and its close button calls
 * CloseModal.
 */
using System.Linq;
using Adic;
using Adic.Container;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class ExperimentsSaveLoadModal : ModalBase
    {
        [Inject] private IInjectionContainer container;
        [Inject] private GameModel gameModel;
        [Inject] private ExperimentRunnerService experimentRunnerService;
        [SerializeField] private TMP_Text txt_PendingReimbursement;
        [SerializeField] private Button btn_Research;
        [SerializeField] private Button btn_Close;

        private ExperimentModel[] experimentsToSave;

        // Use this for initialization
        void Start()
        {
            this.Inject();
            btn_Close.onClick.AsObservable().Subscribe(CloseModal);

            // Uses the same filter as the reset modal: ad experiments are excluded and only
            // SC-priced ones count.
            experimentsToSave = experimentRunnerService.ActiveExperimentsList
                .Where(e => e.Type != ExperimentModel.EType.Ad && e.Currency == "SC").ToArray();
            txt_PendingReimbursement.text = NumberFormat.Convert(experimentsToSave.Sum(e => e.Cost));

            if (experimentsToSave.Length == 0)
            {
                btn_Research.interactable = false;
            }
        }
    }
}
