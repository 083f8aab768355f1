using System;
using System.Collections.Generic;
using System.Linq;
using AdComm;
using AdComm.Service;
using Adic;
using StaticHeader;
using UnityEngine.UI;
using FullInspector;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace AdComm {
    /// <summary>
    /// Lists industry experiments for the selected resource tab in a recycled scroll list. The
    /// layout is: header, inactive items, header, active items. A section and its header are left
    /// out when the section is empty.
    /// </summary>
    public class ExperimentPresenter : BaseBehavior {
        [Header("Tabs")]
        public TabGroup TabGroup;

        [Header("Scroll")]
        public LoopScrollRect LoopScrollRect;

        [Header("Header")]
        public ListSectionHeaderView ListSectionHeaderView;

        public List<string> Resources;

        [Header("Misc")]
        public GameObject IndustryItemPrefab;
        public GameObject HeaderPrefab;

        // Adic
        [Inject]
        GameModel gameModel;

        // Offscreen position
        private static readonly Vector3 OFF_SCREEN_POSITION = new Vector3(0, 9000, 0);

        // All experiment models grouped by resource key
        private Dictionary<string, List<ExperimentModel>> resourceToExperimentList = new Dictionary<string, List<ExperimentModel>>();

        // Current resource group of experiments
        private string currentResourceGroup;

        // List sections of experiments
        private List<ExperimentModel> activeExperiments = new List<ExperimentModel>();
        private List<ExperimentModel> inactiveExperiments = new List<ExperimentModel>();

        // Text used for headers
        private Transform inactiveExperimentsHeader;
        private Transform activeExperimentsHeader;

        // Pool of ExperimentItemView's for the list
        private PrefabObjectPool<ExperimentItemView> experimentItemViewPool;

        // Keep track of scrolling direction, used for when the in and out animations for the division headers finish.
        // If scrolling up, don't activate division headers
        private bool isScrollingUp;

        /// <summary>
        /// Dispose subscriptions that populate the loop.
        /// </summary>
        private CompositeDisposable currentGroupItemsDisposable = new CompositeDisposable();
        private int lastRequestedListIndex = -1;

        void Start() {
            this.Inject();
            // Opening this screen sets the flag on every Start.
            gameModel.Flags["FTUE_ResearchGalleryOpened"] = GameModel.FLAG_ON;

            // Setup headers
            inactiveExperimentsHeader = CreateHeader(AdComm.LocalizationService.Instance.TranslateToken("purchase"));
            activeExperimentsHeader = CreateHeader(AdComm.LocalizationService.Instance.TranslateToken("active"));

            //populate experiment resource group options
            var industryExperiments = gameModel.Experiments.Where(e => e.Type == ExperimentModel.EType.Industry);

            // put experiments into the right lists and right groups
            foreach (var group in Resources) {
                var groupExperiments = industryExperiments
                    .Where(e => AdComm.Resources.Get(e.UnlockGenerator).Group == group)
                            .ToList();
                resourceToExperimentList[group] = groupExperiments;
            }

            TabGroup.OnTabSelected.Subscribe(UpdateListElemViewsAndSorting).AddTo(this.gameObject);

            // Listen to a reset event to update list
            MessageBroker.Default.Receive<ResetExperimentsEvent>()
                .Subscribe(_ => {
                    var currentGroup = currentResourceGroup;
                    // Nulling the group makes the update treat the same tab as changed, so it does
                    // a full clear and scroll to the top.
                    currentResourceGroup = null; // Shake things up a bit by making the group invalid, let methdos resolve logic
                    UpdateListElemViewsAndSorting(currentGroup);
                })
                .AddTo(this.gameObject);

            // Create pool for experiment items
            experimentItemViewPool = new PrefabObjectPool<ExperimentItemView>(IndustryItemPrefab);

            // Very very important to override base-behavior of just instantiating child-items, instead I want to request them from pooled objects
            LoopScrollRect.GetObjectFromPool = GetListElemFromPool;
            LoopScrollRect.ReturnObjectToPool = ReturnListElemToPool;
        }

        void OnDestroy() {
            currentGroupItemsDisposable.Dispose();
        }

        /// <summary>
        /// Maps a list index to a header or item. For example, with 3 inactive and 2 active, index
        /// 0 is the purchase header, 1 to 3 are inactive items, 4 is the active header, and 5 to 6
        /// are active items.
        /// </summary>
        private Transform GetListElemFromPool(int listIndex) {
            // The field is true when the index grows, which the return path uses to decide a
            // header's enabled state.
            isScrollingUp = listIndex > lastRequestedListIndex;
            lastRequestedListIndex = listIndex;

            // Return either header or item
            Transform headerToReturn = null;
            //Start Header
            if (listIndex == 0) {
                headerToReturn = inactiveExperiments.Count > 0 ? inactiveExperimentsHeader : activeExperimentsHeader;
            }
            // Second Header
            if (inactiveExperiments.Count > 0 && listIndex == inactiveExperiments.Count + 1) {
                headerToReturn = activeExperimentsHeader;
            }

            if (headerToReturn != null) {
                headerToReturn.SetParent(LoopScrollRect.content, false);
                ListSectionHeaderView.SetSubHeaderEnabled(headerToReturn.GetComponentInChildren<TMPro.TextMeshProUGUI>(), true);
                return headerToReturn;
            }

            var experimentModel = GetExperimentModelByListIndex(listIndex);
            var experimentItemView = experimentItemViewPool.Get();

            // WireData is called again on a reused view, which replaces the previous model's
            // subscriptions.
            experimentItemView.WireData(experimentModel, null);

            experimentItemView.name = experimentModel.Name;
            experimentItemView.transform.SetParent(LoopScrollRect.content, false);
            return experimentItemView.transform;
        }

        private void ReturnListElemToPool(Transform elemTransform) {
            // Returned cells stay parented under the scroll rect but are parked off screen rather
            // than deactivated.
            elemTransform.SetParent(LoopScrollRect.transform);
            elemTransform.localPosition = OFF_SCREEN_POSITION;
            if (elemTransform == activeExperimentsHeader || elemTransform == inactiveExperimentsHeader) {
                // A header hidden for its emptied section is handed back too, so its text is looked
                // up on inactive objects as well.
                ListSectionHeaderView.SetSubHeaderEnabled(elemTransform.GetComponentInChildren<TMPro.TextMeshProUGUI>(true), isScrollingUp);
            } else {
                var experimentItemView = elemTransform.GetComponent<ExperimentItemView>();
                experimentItemViewPool.Release(experimentItemView);
            }
        }

        /// <summary>
        /// Indices are offset by the headers. With 3 inactive, index 2 maps to
        /// inactiveExperiments[1] and index 5 maps to activeExperiments[0]. With no inactive items,
        /// index 1 maps to activeExperiments[0].
        /// </summary>
        ExperimentModel GetExperimentModelByListIndex(int listIndex) {
            if (inactiveExperiments.Count > 0 && listIndex <= inactiveExperiments.Count) {
                return inactiveExperiments[listIndex - 1];
            } else if (inactiveExperiments.Count > 0 && listIndex > inactiveExperiments.Count) {
                return activeExperiments[listIndex - inactiveExperiments.Count - 2];
            } else {
                return activeExperiments[listIndex - 1];
            }
        }

        Transform CreateHeader(string id) {
            var header = Instantiate(HeaderPrefab, LoopScrollRect.content).transform;
            var textMeshPro = header.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            textMeshPro.text = id;
            ListSectionHeaderView.AddSubHeader(textMeshPro);
            header.name = id;
            header.localPosition = OFF_SCREEN_POSITION;
            return header;
        }

        /// <summary>
        /// Rebuilds both sections for the group. The group must be a key in
        /// resourceToExperimentList, otherwise the lookup throws.
        /// </summary>
        private void UpdateListElemViewsAndSorting(string resourceGroup) {
            // Reset list to scroll top when tab changes
            var didResourceGroupChange = resourceGroup != currentResourceGroup;
            if (didResourceGroupChange) {
                LoopScrollRect.ClearCells();
            }
            currentResourceGroup = resourceGroup;

            // All of experiments
            var allExperiments = resourceToExperimentList[currentResourceGroup];

            // Remove old observables that updated previous sorting
            currentGroupItemsDisposable.Clear();

            activeExperiments.Clear();
            inactiveExperiments.Clear();

            for (var i = 0; i < allExperiments.Count; i++) {
                var experimentModel = allExperiments[i];

                // Skip locked experiments
                if (experimentModel.Unlocked.Value == false) {
                    // Locked experiments are watched so that unlocking one triggers a rebuild.
                    experimentModel.Unlocked
                        .Where(unlocked => unlocked == true)
                        .Subscribe(_ => {
                            UpdateListElemViewsAndSorting(currentResourceGroup);
                        })
                        .AddTo(currentGroupItemsDisposable);
                    continue;
                } else if (experimentModel.Active.Value == true) {
                    // active experiments
                    activeExperiments.Add(experimentModel);
                } else {
                    // inactive experiments
                    inactiveExperiments.Add(experimentModel);
                }

                // Subscribe to experiment active events updates to sorting
                if (experimentModel.MultiPurchase == false) {
                    // Skip(1) ignores the replayed current value, so only a later change re-sorts
                    // the item between sections.
                    experimentModel.Active
                        .Where(a => experimentModel.MultiPurchase == false)
                        .Skip(1)
                        .Subscribe(_ => {
                            UpdateListElemViewsAndSorting(currentResourceGroup);
                        })
                        .AddTo(currentGroupItemsDisposable);
                }
            }

            // Show headers only for non-empty sections
            inactiveExperimentsHeader.gameObject.SetActive(inactiveExperiments.Count > 0);
            activeExperimentsHeader.gameObject.SetActive(activeExperiments.Count > 0);

            // The count is items plus one per non-empty section. For example, 3 inactive and 2
            // active gives 3 + 1 + 2 + 1 = 7.
            LoopScrollRect.totalCount = inactiveExperiments.Count
                                            + (inactiveExperiments.Count > 0 ? 1 : 0)
                                            + activeExperiments.Count
                                            + (activeExperiments.Count > 0 ? 1 : 0);

            // Only hard reset
            if (didResourceGroupChange) {
                // put the content to the top
                var locPos = LoopScrollRect.content.localPosition;
                locPos.y = 0;
                LoopScrollRect.content.localPosition = locPos;

                // hard reset
                ListSectionHeaderView.ResetSorting();
            } else {
                LoopScrollRect.RefreshAndRefillCells();
            }

            // Stop all movement so we don't overscroll anywhere
            LoopScrollRect.StopMovement();
            // The value 5 is passed to LoopScrollRect as is.
            LoopScrollRect.SkipAccelerationOnNextCalculation = 5;
        }
    }
}
