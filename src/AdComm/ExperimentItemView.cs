/*
 * Shows one experiment as a list card: title, icon, reward lines, cost label and a purchase button
 * whose visibility follows the experiment's Active state. A card is set up in one of two ways.
 * WireData reuses one injected view model and can be called again when a pooled card is rewired;
 * SetViewModel is called once with a view model built elsewhere. The view model's DataWired stream
 * drives OnDataWired, which fills the widgets and adds its subscriptions to dataWiredDisposables
 * so the next WireData can drop them. A purchase click either starts research or, when the cost
 * can't be paid, offers a jump to the store's Gold panel.
 */
using System;
using Adic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using AdComm;
using UniRx;

namespace AdComm {
    public class ExperimentItemView : MonoBehaviour {
        public Image Img_Icon;
        public Image Img_Highlight;
        public VerticalLayoutGroup LayoutGroup;
        public LayoutElement LayoutElementPurchase;
        public LayoutElement LayoutElementActive;
        public TMPro.TextMeshProUGUI Txt_Title;
        public TMPro.TextMeshProUGUI Txt_Description;
        public TMPro.TextMeshProUGUI Txt_RewardDescription;
        public TMPro.TextMeshProUGUI Txt_Research;

        public Button Btn_Purchase;

        public Transform ExtraDescriptionContainer;

        [Inject]
        public IconService IconService;

        [Inject]
        private NavigationService navService;

        [Inject]
        private ExperimentItemViewModel ViewModel;

        /// <summary>
        /// Holds only subscriptions tied to the currently wired experiment. It is cleared, not
        /// disposed, on rewire so it stays usable, and it is disposed once in OnDestroy.
        /// </summary>
        public UniRx.CompositeDisposable dataWiredDisposables = new CompositeDisposable();

        void OnDestroy() {
            if (ViewModel!=null) {
                ViewModel.Dispose();
            }
            dataWiredDisposables.Dispose();
        }

        /// <summary>
        /// Clearing first means a pooled card rewired to another experiment stops reacting to the
        /// previous one before the new subscriptions are added.
        /// </summary>
        public void WireData(ExperimentModel model, Action onBecameActive) {
            // wipe anything setup previously...
            dataWiredDisposables.Clear();

            // ViewModel is null only before the first injection, so the click and DataWired
            // subscriptions are made once per card rather than once per call.
            if (ViewModel == null) {
                // do this once
                this.Inject();

                // now wire up user input
                Btn_Purchase.onClick.AsObservable().Subscribe(OnClickedPurchase);

                // this component is interested in data wired event (and teardown)
                ViewModel.DataWired.Subscribe(OnDataWired);
            }

            // this is a one-off setup given data
            // upate when data changes...
            if (onBecameActive!=null) {
                // Skip(1) drops the value current at subscription, so onBecameActive fires only on
                // a later change to true, and only for a single-purchase experiment.
                model.Active
                    .Skip(1)
                    .Where(active => model.MultiPurchase == false && active == true)
                    .Subscribe(_ => {
                        onBecameActive();
                    })
                    .AddTo(dataWiredDisposables);
            }

            ViewModel.WireData(model);
        }

        /// <summary>
        /// Only one setup is allowed; a second call logs an error and keeps the first view model.
        /// The Active subscription here lives as long as the GameObject, not dataWiredDisposables.
        /// </summary>
        public void SetViewModel(ExperimentItemViewModel viewModel) {
            if (ViewModel == null) {
                this.Inject();
                this.ViewModel = viewModel;
                Btn_Purchase.onClick.AsObservable().Subscribe(OnClickedPurchase);

                ViewModel.DataWired.Subscribe(OnDataWired);

                // x is true while the experiment can still be bought: not active, or active but
                // multi-purchase. Example: an active single-purchase experiment gives false, so
                // the button hides, the highlight shows, bottom padding drops to 40 and the active
                // layout element takes over from the purchase one.
                ViewModel.Experiment.Active
                    .Select(v => (v == false) || (v == true && ViewModel.Experiment.MultiPurchase == true))
                    .Subscribe(x => {
                        Btn_Purchase.gameObject.SetActive(x);
                        if (Img_Highlight!=null) {
                            Img_Highlight.enabled = !x;
                        }
                        if (LayoutGroup!=null) {
                            LayoutGroup.padding.bottom = (!x) ? 40 : 60;
                        }
                        if (LayoutElementActive!=null && LayoutElementPurchase!=null) {
                            LayoutElementActive.enabled = !x;
                            LayoutElementPurchase.enabled = x;
                        }
                    })
                    .AddTo(this.gameObject);
            } else {
                Debug.LogError("Attempting to set up a viewmodel twice.");
            }
        }

        /// <summary>
        /// Called each time data is wired; WireData has already cleared the earlier wiring's
        /// subscriptions.
        /// </summary>
        void OnDataWired(ExperimentModel experiment) {
            ViewModel.Experiment.Active
                .Select(v => (v == false) || (v == true && ViewModel.Experiment.MultiPurchase == true))
                .Subscribe(x => {
                    Btn_Purchase.gameObject.SetActive(x);
                    if (Img_Highlight!=null) {
                        Img_Highlight.enabled = !x;
                    }
                    if (LayoutGroup!=null) {
                        LayoutGroup.padding.bottom = (!x) ? 40 : 60;
                    }
                    if (LayoutElementActive!=null && LayoutElementPurchase!=null) {
                        LayoutElementActive.enabled = !x;
                        LayoutElementPurchase.enabled = x;
                    }
                })
                .AddTo(dataWiredDisposables);

            if (Txt_Title!=null) {
                Txt_Title.text = experiment.Name;
            }
            if (Img_Icon!=null) {
                Img_Icon.sprite = IconService.LargeIcon(experiment.IconKey);
            }

            // The card's GameObject follows Unlocked, so a locked experiment hides the whole card.
            experiment.Unlocked.Subscribe(gameObject.SetActive).AddTo(dataWiredDisposables);

            if (Txt_Description!=null) {
                Txt_Description.text = experiment.Description;
            }

            if (Txt_RewardDescription!=null) {
                Txt_RewardDescription.text = experiment.Rewards[0].Description;
                // A reward value of 1 or more is shown green and below 1 red; for example 1.5 is
                // green and 0.8 is red.
                Txt_RewardDescription.color = (experiment.Rewards[0].Value >= 1) ? AdCommColors.GreenText : AdCommColors.RedText;

                // extra description rewards
                ExtraDescriptionContainer.DestroyChildren();
                // Index 0 is already shown in Txt_RewardDescription. Each later reward with a
                // non-empty description gets a clone of that label, and the container is emptied
                // just before the loop so rewiring does not stack old clones.
                for(int i = 1; i < experiment.Rewards.Length; i++) {
                    if (!string.IsNullOrEmpty(experiment.Rewards[i].Description)) {
                        var go = Instantiate(Txt_RewardDescription.gameObject, ExtraDescriptionContainer);
                        var tmp = go.GetComponent<TMPro.TextMeshProUGUI>();
                        tmp.text = experiment.Rewards[i].Description;
                        tmp.color = (experiment.Rewards[i].Value >= 1) ? AdCommColors.GreenText : AdCommColors.RedText;
                    }
                }
            }
            Txt_Research.text = experiment.Cost.CurrencyString();
        }

        private void OnClickedPurchase(Unit unit) {
            var experiment = ViewModel.Experiment;
            // Affordability is read once at click time from the current CanAfford value.
            var canAfford = experiment.CanAfford.Value;

            if (canAfford) {
                // Reseach experiment
                StartPurchase();
            } else {
                var header = LocalizationService.Instance.TranslateToken("Can't.Afford.Header");
                var text = LocalizationService.Instance.TranslateToken("Can't.Afford.Copy");

                var modalWindow = navService.CreateModal<QuestionModal>(
                            "Prefabs/Modals/QuestionModal",
                            new object[] { new QuestionModal.AskModel { Header = header, Question = text } })
                    .OnClick.Where(v => v == QuestionModal.ClickedButton.Yes)
                    .Subscribe(_ =>
                        {
                            // Subscribing to WindowReady before CreateWindow means a ready signal
                            // raised while the store is being created is not missed. Take(1)
                            // limits the Gold-panel switch to that first window.
                            navService.WindowReady.Take(1).Subscribe(x =>
                            {
                                var p = x.GetComponent<ShopPresenter>();
                                p.ShowPanel("Gold");
                            }).AddTo(gameObject);
                            navService.CreateWindow(UnityEngine.Resources.Load<GameObject>("Prefabs/Store/Store"));
                        }
                    );
            }
        }

        void StartPurchase() {
            ViewModel.Research();
        }
    }
}
