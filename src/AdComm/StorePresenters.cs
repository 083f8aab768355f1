/*
 * Builds the store's UI pieces from catalog items. StoreBundleView fills one bundle card when Init
 * is called. Init pulls the matching store data from DataService, then writes the name, the price
 * and the pre-discount price, adds one child per reward, runs a countdown, and hides or destroys
 * the card as the item's state changes. Its purchase button hands the item and currency back
 * through the callback given to Init. StorePresenter sets a first-run flag when it starts.
 * StorePromoButtonView watches the limited-time items and shows a countdown for the one with the
 * least time left, choosing again whenever the list's count changes; clicking it opens a bundle
 * modal.
 */
using System;
using System.Linq;
using Adic;
using FullInspector;
using Gamelogic.Extensions;
using Gamelogic.Extensions.Algorithms;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    /// <summary>
    /// Provides a simple, fire-and-forget view setup that includes an icon pic, title, description and price.
    /// </summary>
    public class StoreBundleView : MonoBehaviour, Platforms.IPlatformStoreItemView
    {
        /// <summary>
        /// One instance of this prefab is created under BundleContent per shown reward; it must
        /// carry a StoreBundleItem component, which CreateBundleItems reads without a null check.
        /// </summary>
        public GameObject BundleItemPrefab;
        public Transform BundleContent;

        public TextMeshProUGUI Txt_BundleName;
        public TextMeshProUGUI Txt_Price;
        public TextMeshProUGUI Txt_TimeRemaining;
        public TextMeshProUGUI Txt_BundleValue;
        public TextMeshProUGUI Txt_BonusItems;
        public TextMeshProUGUI Txt_OriginalPrice;

        public GameObject Go_BonusItems;

        public Button Btn_Purchase;
        public Button[] Btn_Infos;

        /// <summary>
        /// These injected services are only filled by this.Inject() in Init, so none are usable
        /// before Init runs.
        /// </summary>
        [Inject] private IconService iconService;
        [Inject] private Platforms.IPlatformStore platformStore;
        [Inject] private NavigationService navService;
        [Inject] private StoreItemService storeService;
        [Inject] private GameModel model;
        [Inject] private DataService dataService;

        /// <summary>
        /// Set by Init and read later by ShowInfo and OnClick, so the info and purchase buttons act
        /// on the item given to the most recent Init.
        /// </summary>
        private Platforms.CatalogStoreItem storeItem;
        private System.Action<Platforms.CatalogStoreItem, string> onClickCallback;
        /// <summary>
        /// Starts as Disposable.Empty so OnDestroy can dispose it even when WireTimer never
        /// subscribed, for example when Txt_TimeRemaining is unassigned.
        /// </summary>
        private IDisposable timerDisposable = Disposable.Empty;

        /// <summary>
        /// Caps how many reward children CreateBundleItems creates; rewards past the cap are only
        /// counted in the bonus-items text.
        /// </summary>
        public int MaxItemCount = 999;

        private void OnDestroy()
        {
            this.timerDisposable.Dispose();
        }

        /// <summary>
        /// Must be called after the view is instantiated; injection comes first because every later
        /// step uses the injected services.
        /// </summary>
        public void Init(Platforms.CatalogStoreItem item, System.Action<Platforms.CatalogStoreItem, string> onClick)
        {
            this.Inject();

            transform.localScale = Vector3.one;
            this.storeItem = item;
            this.onClickCallback = onClick;

            // The item's IsActive stream drives this card's visibility, and the subscription ends
            // when the card's GameObject is destroyed.
            item.IsActive
                .Subscribe(gameObject.SetActive)
                .AddTo(gameObject);

            // The steps below read Rewards and Discount from this entry without a null check, so
            // the store data must hold an entry with the same ItemId.
            var storeItemData = dataService.Store.FirstOrDefault(x => x.ItemId == item.ItemId);

            WireViews(item, storeItemData);
            CreateBundleItems(item, storeItemData);
            WireTimer(item);

            if (null != Go_BonusItems)
            {
                // For example, 12 rewards with MaxItemCount 9 give count 3, so the bonus text
                // shows with 3 and the suffix "s"; a count of 1 uses an empty suffix, and zero or
                // less hides the object.
                var count = storeItemData.Rewards.Length - MaxItemCount;

                Go_BonusItems.SetActive(count > 0);

                Txt_BonusItems.text = string.Format(LocalizationService.Instance.TranslateToken("bonus.items"), count, count <= 1 ? string.Empty : "s");
            }

            // When this item is removed from the limited-time list, the card is hidden; items are
            // matched with ==.
            storeService.LimitedTimeItems
                .ObserveRemove()
                .Where(x => x.Value == storeItem)
                .Subscribe(_ =>
                {
                    this.gameObject.SetActive(false);
                })
                .AddTo(gameObject);

            // Every info button opens the same modal for the current store item.
            foreach (var btn in Btn_Infos)
            {
                btn.OnClickAsObservable()
                    .Subscribe(_ =>
                    {
                        ShowInfo();
                    })
                    .AddTo(this.gameObject);
            }
        }

        private void ShowInfo()
        {
            // The first virtual-currency price decides the modal: key "RM" opens RMBundleModal and
            // any other key opens ScienceBundleModal; First throws when the item has no prices.
            var priceData = storeItem.StoreItem.VirtualCurrencyPrices.First();

            string path = (priceData.Key == "RM") ? "RMBundleModal" : "ScienceBundleModal";

            navService.CreateModal($"Prefabs/Modals/{path}", this.storeItem);
        }

        private void WireTimer(Platforms.CatalogStoreItem item)
        {
            // Unity's bool conversion skips this when the text is unassigned or destroyed; because
            // the Purchased subscription sits inside the check, a card without time text is not
            // destroyed on purchase.
            if (Txt_TimeRemaining)
            {
                this.Txt_TimeRemaining.text = string.Empty;
                var timerBase = LocalizationService.Instance.TranslateToken("Time Remaining");

                // Seconds become a TimeSpan, and DistinctUntilChanged on the Seconds component
                // (-59 to 59) lets the text refresh only when that component changes.
                timerDisposable = item.TimeRemaining
                    .Select(v => TimeSpan.FromSeconds(v))
                    .DistinctUntilChanged(v => v.Seconds)
                    .Select(v => v)
                    .Subscribe(v =>
                    {
                        // Seconds is the component, not the total, so -2.4 s total gives -2 and
                        // shows "Last Chance!", while -0.4 s gives 0 and still formats a
                        // countdown.
                        if (v.Seconds < 0)
                        {
                            this.Txt_TimeRemaining.text = $"<color={AdCommColors.RedTextHex}>Last Chance!</color>";
                            timerDisposable.Dispose();
                        }
                        else
                        {
                            // timerBase is the translated template, and its first placeholder
                            // receives the countdown string.
                            Txt_TimeRemaining.text = string.Format(timerBase, v.ToCountdown());
                        }
                    });

                item.Purchased
                    .Where(x => x)
                    .Subscribe(_ => 
                    {
                        // Once Purchased turns true, the card is destroyed after a 0.5 second
                        // delay.
                        Destroy(gameObject, 0.5f);
                    })
                    .AddTo(gameObject);
            }
        }

        private void CreateBundleItems(Platforms.CatalogStoreItem item, JsonData.StoreItemData storeItem)
        {
            // The storeItem parameter here is the JSON store data and hides the field of the same
            // name.
            for (int i = 0; i < storeItem.Rewards.Length; i++)
            {
                if (i >= MaxItemCount)
                {
                    break;
                }

                var reward = storeItem.Rewards[i];
                var go = Instantiate(BundleItemPrefab, BundleContent);

                go.name = reward.RewardId;

                var view = go.GetComponent<StoreBundleItem>();

                string iconKey = string.Empty;
                string description = reward.Description;

                switch (reward.Reward)
                {
                    case RewardModel.RewardType.Experiment:
                        {
                            // When the experiment is found, the description's placeholder gets the
                            // reward value times the experiment's first reward value, for example
                            // 3 × 50 = 150; otherwise the icon key stays empty and the description
                            // is used unformatted.
                            var exp = this.model.Experiments.FirstOrDefault(x => x.Id == reward.RewardId);

                            if (exp != null)
                            {
                                iconKey = exp.IconKey;
                                description = string.Format(description, reward.Value * exp.Rewards[0].Value);
                            }
                            break;
                        }
                    case RewardModel.RewardType.Resources:
                        {
                            if (reward.RewardId == Resources.GetByCurrency("SC").Id)
                            {
                                // Tiers by amount: above 1500 is tier 3, above 500 is tier 2, and
                                // anything else is tier 1, so 800 gives vc-science2 and exactly
                                // 1500 also gives vc-science2.
                                iconKey = reward.Value > 1500 ? "vc-science3" : reward.Value > 500 ? "vc-science2" : "vc-science1";
                            }
                            else
                            {
                                iconKey = reward.RewardId;
                            }
                            break;
                        }
                    case RewardModel.RewardType.VirtualCurrency:
                        {
                            if (reward.RewardId == "SC")
                            {
                                iconKey = reward.Value > 1500 ? "vc-science3" : reward.Value > 500 ? "vc-science2" : "vc-science1";
                            }
                            else if (reward.RewardId == "GO")
                            {
                                // Gold tiers step at 250, 500, 1000, 1500 and 2000, each
                                // exclusive, so 1200 gives vc-gold4 and exactly 250 gives
                                // vc-gold1.
                                iconKey = reward.Value > 2000 ? "vc-gold6" : reward.Value > 1500 ? "vc-gold5" : reward.Value > 1000 ? "vc-gold4" : reward.Value > 500 ? "vc-gold3" : reward.Value > 250 ? "vc-gold2" : "vc-gold1";
                            }
                            break;
                        }

                    default:
                        break;
                }

                // Reward types or currencies that match no case reach this call with an empty icon
                // key.
                view.WireItem(iconService.LargeIcon(iconKey), reward.Name, description);
            }
        }

        private void WireViews(Platforms.CatalogStoreItem item, JsonData.StoreItemData storeItem)
        {
            if (Txt_BundleName)
            {
                Txt_BundleName.text = item.CatalogItem.DisplayName;
            }

            if (Txt_Price)
            {
                var price = item.StoreItem.VirtualCurrencyPrices.First();
                // The platform's localized price string is used when metadata exists; otherwise
                // GetPrice formats the raw first price.
                Txt_Price.text = item.Metadata == null ? this.GetPrice(price.Value, price.Key) : item.Metadata.localizedPriceString;
                this.Btn_Purchase.onClick.AsObservable().Subscribe(_ => OnClick(price.Key));

                if (Txt_OriginalPrice)
                {
                    // Without metadata an RM price is in hundredths, as in GetPrice.
                    double itemPrice = item.Metadata == null ? (price.Key == "RM" ? price.Value / 100.0 : price.Value) : (double)item.Metadata.localizedPrice;
                    // The pre-discount price is the price divided by (1 - Discount), so 4.99 at a
                    // Discount of 0.5 shows 9.98; a Discount of 1 divides by zero and gives
                    // infinity.
                    double discountedPrice = itemPrice / (1f - storeItem.Discount);

                    // Any other currency is shown as the plain number, as GetPrice shows it.
                    this.Txt_OriginalPrice.text = price.Key == "RM" ? discountedPrice.ToString("C2") : discountedPrice.ToString("0");
                }
            }

            if (Txt_BundleValue)
            {
                // Discount is a fraction, shown as a percentage, so 0.25 is passed as 25.
                this.Txt_BundleValue.text = string.Format(LocalizationService.Instance.TranslateToken("bundle.discount"), storeItem.Discount * 100f);
            }
        }

        /// <summary>
        /// An "RM" price is stored in hundredths and shown as currency with two decimals in the
        /// current culture, so 499 becomes 4.99; any other currency is shown as the plain integer.
        /// </summary>
        private string GetPrice(uint price, string currency)
        {
            switch (currency)
            {
                case "RM":
                    var dec = price / 100.0M;
                    return dec.ToString("C2");
                default:
                    break;
            }

            return price.ToString();
        }

        private void OnClick(string currency)
        {
            // Without a callback from Init, a click only logs an error and no purchase starts.
            if (this.onClickCallback != null)
            {
                onClickCallback(storeItem, currency);
            }
            else
            {
                Debug.LogErrorFormat("[{0}] OnClick not bound, unable to initiate purchase.", GetType().FullName);
            }
        }
    }

    public class StorePresenter : BaseBehavior
    {
        [NonSerialized, Inject]
        public GameModel Model;

        private void Start()
        {
            this.Inject();

            // Marks the store as opened in the model's flags each time this presenter starts.
            Model.Flags["FTUE_StoreOpened"] = GameModel.FLAG_ON;
        }
    }

    /// <summary>
    /// A simple button that opens the modal for the limited-time bundle that expires first.
    /// It shows the remaining time so the player can notice a promotion they could otherwise miss.
    /// </summary>
    public class StorePromoButtonView : BaseBehavior
    {
        public Button Btn_OnClick;

        /// <summary>
        /// The countdown text turns red once the remaining time is at or below this many minutes.
        /// </summary>
        public float WarningThresholdInMinutes = 120f; // 2 hours

        [Inject] private StoreItemService storeService;
        [Inject] private NavigationService navService;

        private Platforms.CatalogStoreItem bundleItem;

        private IDisposable timerDisposable = Disposable.Empty;
        public TextMeshProUGUI Txt_TimeRemaining;

        private void Start()
        {
            this.Inject();

            // The button starts hidden, and NextPromo shows it only when a limited-time item
            // exists; the count subscription below is tied to the object's destruction, not to its
            // active state.
            this.gameObject.SetActive(false);

            NextPromo();

            // Any add or remove in the limited-time list picks the promoted item again.
            storeService.LimitedTimeItems.ObserveCountChanged()
                .Subscribe(_ => 
                    {
                        NextPromo();
                    })
                .AddTo(gameObject);

            Btn_OnClick.OnClickAsObservable()
                .Subscribe(x => OnClick())
                .AddTo(gameObject);
        }

        private void OnDestroy()
        {
            this.timerDisposable.Dispose();
        }

        private void NextPromo()
        {
            if (storeService.LimitedTimeItems.Any())
            {
                // Picks the item whose current TimeRemaining value is lowest.
                var soonestItem = storeService.LimitedTimeItems.MinBy(x => x.TimeRemaining.Value);

                if (soonestItem != null)
                {
                    if (Txt_TimeRemaining)
                    {
                        // Each call disposes the earlier timer subscription before replacing it.
                        timerDisposable.Dispose();
                        timerDisposable = soonestItem.TimeRemaining
                            .Select(v => TimeSpan.FromSeconds(v))
                            .DistinctUntilChanged(v => v.Seconds)
                            .Subscribe(v =>
                            {
                                Txt_TimeRemaining.text = v.ToCountdown();

                                //Is in warming
                                Txt_TimeRemaining.color = v.TotalMinutes <= WarningThresholdInMinutes
                                    ? AdCommColors.RedText
                                    : UnityEngine.Color.white;

                                // At zero or below, "Last Chance!" replaces the countdown and the
                                // timer subscription stops updating.
                                if (v.TotalSeconds <= 0)
                                {
                                    Txt_TimeRemaining.text = "Last Chance!";
                                    timerDisposable.Dispose();
                                }
                            });
                    }

                    // The button is shown and the item stored even when there is no countdown text
                    // to update.
                    this.gameObject.SetActive(true);
                    this.bundleItem = soonestItem;
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }

        private void OnClick()
        {
            // Opens RMBundleModal for the promoted item regardless of its price currency, unlike
            // StoreBundleView.ShowInfo.
            navService.CreateModal("Prefabs/Modals/RMBundleModal", this.bundleItem);
        }
    }
}
