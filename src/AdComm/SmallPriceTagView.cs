/*
 * A price tag popup driven by an injected presenter. It starts hidden and appears when the
 * presenter sends a new cost list, then builds one row per cost whose value and color follow that
 * cost's streams. A close signal hides it again. The heading icon appears once an item resource
 * arrives. The buy button's interactivity and label follow the presenter, and clicks go back to
 * it.
 */
using System.Collections.Generic;
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class SmallPriceTagView : MonoBehaviour
    {
        public Color QtyAvailable = Color.white;
        public Color QtyUnavailable = Color.white;

        public Image Icn_Heading;

        public Transform Trn_Container;
        public GameObject ItemPrefab;

        public Button Btn_Buy;
        public TMPro.TextMeshProUGUI Txt_Buy;

        [Inject]
        protected PriceTagPresenter presenter;

        [Inject]
        protected IconService iconService;

        private string buyButtonText;

        private void Start()
        {
            this.Inject();
            // Hidden until the first cost list arrives in OnNewCost.
            this.gameObject.SetActive(false);

            // The authored button text is the format; {0} gets the buy amount.
            this.buyButtonText = this.Txt_Buy.text;
            this.Btn_Buy.gameObject.SetActive(false);
            this.Icn_Heading.gameObject.SetActive(false);

            this.presenter.OnNewCost
                .Subscribe(OnNewCost)
                .AddTo(this.gameObject);

            this.presenter.ItemResource
                .Subscribe(resource =>
                {
                    this.Icn_Heading.gameObject.SetActive(true);
                    this.Icn_Heading.sprite = this.iconService.SmallIcon(resource);
                }).AddTo(this.gameObject);

            this.presenter.CanBuy
                .Subscribe(can => { this.Btn_Buy.interactable = can; })
                .AddTo(this.gameObject);

            // CombineLatest emits only once both the buy quantity and the item resource have a
            // value, then again whenever either changes.
            this.presenter.BuyQty.CombineLatest(this.presenter.ItemResource, (qty, resource) =>
                {
                    return new Tuple<double, Resources.ResourceModel>(qty, resource);
                })
                .Subscribe(tuple =>
                {
                    this.Txt_Buy.text = this.BuyButtonText(tuple.Item1);
                })
                .AddTo(this.gameObject);

            this.presenter.ClosePriceTag
                .Subscribe(_ => { this.gameObject.SetActive(false); })
                .AddTo(this.gameObject);

            this.Btn_Buy.OnClickAsObservable()
                .Subscribe(_ => this.presenter.OnClickBuy())
                .AddTo(this.gameObject);
        }

        private void OnNewCost(List<CostItemModel> costs)
        {
            this.gameObject.SetActive(true);
            // Old rows are removed before the new list is built. Destroy completes at the end of
            // the frame, so the child count stays fixed during the loop.
            for (int i = this.Trn_Container.childCount - 1; i >= 0; i--)
            {
                Destroy(this.Trn_Container.GetChild(i).gameObject);
            }

            foreach (var c in costs)
            {
                var view = Instantiate(this.ItemPrefab).GetComponent<CostItemView>();
                view.transform.SetParent(this.Trn_Container);
                view.transform.localScale = Vector3.one;
                view.Img_ResourceIcon.sprite = this.iconService.SmallIcon(c.Resource);
                // Tied to the row's lifetime, so the subscriptions end when the row is destroyed
                // on the next rebuild.
                c.Quantity.Subscribe(qty => { view.Txt_Value.text = qty.CurrencyString(); })
                    .AddTo(view.gameObject);
                c.Color.Subscribe(x => { view.Txt_Value.color = x; })
                    .AddTo(view.gameObject);
                // The buy button appears once there is at least one cost; an empty list leaves its
                // visibility as it was.
                this.Btn_Buy.gameObject.SetActive(true);
            }
        }

        private string BuyButtonText(double qty)
        {
            // A quantity of zero or less falls back to the presenter's minimumBuyAmount for the
            // label.
            var amnt = qty > 0 ? qty : this.presenter.minimumBuyAmount;
            return string.Format(this.buyButtonText, amnt.CurrencyString());
        }
    }
}
