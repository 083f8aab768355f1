/*
 * Builds the gold-experiments shop screen: one card per State-type experiment in
 * Trn_StateContainer, plus three labels for autoclicker count, the permanent State speed
 * multiplier and warped hours. Each label's authored text is kept as a string.Format template and
 * rebound to reactive values, with subscriptions tied to this GameObject's lifetime. Injection
 * must run first in Start, since every later step reads injected services.
 */
using System;
using System.Linq;
using AdComm;
using AdComm.Service;
using AdComm.Service.Save;
using Adic;
using Adic.Container;
using UnityEngine;
using UnityEngine.UI;
using FullInspector;
using UniRx;

namespace AdComm {
    public class ExperimentShopPresenter : MonoBehaviour {
        public Button Btn_Help;

        [Header("State")]
        public Transform Trn_StateContainer;
        public GameObject StateItemPrefab;

        public TMPro.TextMeshProUGUI Txt_NumClickers;
        public TMPro.TextMeshProUGUI Txt_SpeedBoosts;
        public TMPro.TextMeshProUGUI Txt_HoursWarped;

        // Purchases
        [Header("Scientists")]
        public Button Btn_Store;

        /// <summary>
        /// NonSerialized keeps Unity from saving these injected references; this.Inject() in Start
        /// fills them.
        /// </summary>
        [NonSerialized, Inject] public IInjectionContainer Container;
        [NonSerialized, Inject] public GameModel Model;
        [NonSerialized, Inject] public ExperimentRunnerService ExperimentRunnerService;
        [NonSerialized, Inject] public SaveService SaveService;

        [Inject]
        private NavigationService navService;

        /// <summary>
        /// Authored label text, captured before the first write and reused as the format template,
        /// with {0} taking the value.
        /// </summary>
        private string defaultNumClickers;
        private string defaultSpeedBoosts;
        private string defaultHoursWarped;

        private void Start() {
            this.Inject();

            this.Model.Flags["FTUE_GoldStoreOpened"] = GameModel.FLAG_ON;

            // Help Button text explaining purpose of this area
            if (this.Btn_Help != null) {
                this.Btn_Help.onClick.AsObservable().Subscribe(_ => OnHelp());
            }

            // GOLD EXPERIMENTS

            // State
            this.Trn_StateContainer.DestroyChildren();
            var stateExperiments = this.Model.Experiments.Where(e => e.Type == ExperimentModel.EType.State);
            foreach (var experiment in stateExperiments) {
                InstantiateStateView(experiment);
            }

            this.defaultNumClickers = Txt_NumClickers.text;
            // The label shows 0 until a Qty emits. Every autoclicker experiment's Qty writes to
            // this same label, so it shows whichever emitted last, not a sum. Experiments added to
            // the list later are hooked by the ObserveAdd subscription below.
            Txt_NumClickers.text = string.Format(this.defaultNumClickers, 0);
            var totalComputers = this.ExperimentRunnerService.AutoclickerExperimentsList.Count;
            for(int i = 0; i < totalComputers; i++) {
                ExperimentRunnerService.AutoclickerExperimentsList[i].Qty
                    .SubscribeToText(
                        Txt_NumClickers,
                        v => string.Format(this.defaultNumClickers, v)
                    ).AddTo(gameObject);
            }
            this.ExperimentRunnerService.AutoclickerExperimentsList.ObserveAdd().Subscribe(x => {
                x.Value.Qty.SubscribeToText(Txt_NumClickers, v => string.Format(this.defaultNumClickers, v)).AddTo(gameObject);
            }).AddTo(gameObject);

            this.defaultSpeedBoosts = Txt_SpeedBoosts.text;
            this.ExperimentRunnerService.PermanentTotalSpeedMultiplierByType[ExperimentModel.EType.State]
                .SubscribeToText(
                    Txt_SpeedBoosts,
                    v => string.Format(this.defaultSpeedBoosts, v)
                ).AddTo(gameObject);

            this.defaultHoursWarped = Txt_HoursWarped.text;
            // If the fallback property is used, nothing else holds it, so the label shows its
            // initial 0 and never changes.
            Model.Stats.TryGetValue("Experiment.Researched.WarpedTotal", new ReactiveProperty<double>())
                .SubscribeToText(
                    Txt_HoursWarped,
                    v => string.Format(this.defaultHoursWarped, v)
                ).AddTo(gameObject);
        }

        /// <summary>
        /// The view model is wired before SetViewModel because SetViewModel reads
        /// viewModel.Experiment right away to bind the button state. localScale is reset because
        /// SetParent keeps the world scale.
        /// </summary>
        void InstantiateStateView(ExperimentModel experiment) {
            var template = Instantiate(StateItemPrefab).transform;
            template.transform.SetParent(Trn_StateContainer);
            template.transform.localScale = Vector3.one;

            var viewModel = Container.Resolve<ExperimentItemViewModel>();
            viewModel.WireData(experiment);
            template.GetComponent<ExperimentItemView>().SetViewModel(viewModel);
            template.name = viewModel.Experiment.Id;
        }

        void OnHelp() {
            var header = "Experiments";
            // The help copy is fixed English text here and is not looked up through
            // LocalizationService.
            var text = "Earn Scientists by discovering capsules and put them to work on various Experiments! (Hint: Click on the big green buttons repeatedly - you'll dig up some capsules in no time!)";
            text += "\n\n";
            text += "Apply your Scientists to:" + "\n\n";
            text += "Trial Experiments: Time-limited boosts" + "\n\n";
            text += "Industry Experiments: Permanent boosts for select generators" + "\n\n";
            text += "State Experiments: Permanent boosts for ALL of your generators";

            // Header and text are passed as the modal's construction arguments, in that order.
            navService.CreateModal(
                "Prefabs/Modals/PopupModal",
                new object[] { header, text }
            );
        }
    }
}
