/*
 * Shows the price tag panel. It hides itself at start, opens on each cost list from the presenter,
 * fills a fixed pool of child cost item views, and plays its outro when the presenter asks it to
 * close. Presenter streams drive the heading, resource icon, buy-button label and whether buying
 * is allowed. Holding the buy button with the left mouse button calls the presenter's buy at once
 * and again every BuyRepeatInterval seconds. The repeats stop on release, pointer exit, a focus
 * change or the button turning non-interactable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace AdComm
{
	public class PriceTagView : MonoBehaviour
	{
		public TextMeshProUGUI Txt_CostOf;
		public TextMeshProUGUI Txt_Heading;
		public Image Icn_Heading;
		public GameObject ItemPrefab;
		public Button Btn_Buy;
		public float BuyRepeatInterval;
		public TextMeshProUGUI Txt_Buy;
		public Animator Animator;

		[Inject] protected PriceTagPresenter presenter;
		[Inject] protected IconService iconService;

		private string buyButtonText;
		private string defaultCostOfText;

		private List<CostItemView> costItemViewList = new List<CostItemView>();
		private readonly CompositeDisposable costDisposables = new CompositeDisposable();

		private void Start()
		{
			this.Inject();

			gameObject.SetActive(false);
			// The authored texts are kept as format strings. The cost-of text takes the resource's
			// ActionIng, and the buy text takes a quantity and a resource label.
			defaultCostOfText = Txt_CostOf.text;
			buyButtonText = Txt_Buy.text;

			Btn_Buy.gameObject.SetActive(false);
			Icn_Heading.gameObject.SetActive(false);

			presenter.OnNewCost.Subscribe(OnNewCost).AddTo(gameObject);
			// Per-cost subscriptions are cleared on each new list and disposed with the object.
			costDisposables.AddTo(gameObject);
			presenter.Heading.Subscribe((string heading) =>
			{
				Txt_Heading.gameObject.SetActive(!string.IsNullOrEmpty(heading));
				Txt_Heading.text = heading;
			}).AddTo(gameObject);
			presenter.ItemResource.Subscribe((Resources.ResourceModel resource) =>
			{
				Icn_Heading.gameObject.SetActive(true);
				Icn_Heading.sprite = iconService.SmallIcon(resource);
				Txt_CostOf.text = string.Format(defaultCostOfText, resource.ActionIng);
			}).AddTo(gameObject);

			presenter.CanBuy.Subscribe((bool can) =>
			{
				Btn_Buy.interactable = can;
			}).AddTo(gameObject);

			Observable.CombineLatest(presenter.BuyQty, presenter.ItemResource, (qty, resource) =>
			{
				return new UniRx.Tuple<double, Resources.ResourceModel>(qty, resource);
			}).Subscribe((UniRx.Tuple<double, Resources.ResourceModel> tuple) =>
			{
				Txt_Buy.text = BuyButtonText(tuple.Item1, tuple.Item2);
			}).AddTo(gameObject);

			presenter.ClosePriceTag.Subscribe(_ =>
			{
				Close();
			}).AddTo(gameObject);

			// Amb follows whichever source fires first, so the first pointer-up, pointer-exit or
			// focus event ends the hold.
			var mouseUp = Observable.Amb(
				Observable.Amb(
					Btn_Buy.OnPointerUpAsObservable().AsUnitObservable(),
					Btn_Buy.OnPointerExitAsObservable().AsUnitObservable()
				),
				Observable.EveryApplicationFocus().AsUnitObservable()
			);

			Btn_Buy.OnPointerDownAsObservable()
				.Where(input => input.button == PointerEventData.InputButton.Left)
				.Subscribe(_ =>
				{
					// StartWith fires the first buy on pointer down. Later buys repeat each
					// interval only while the button stays interactable, so losing the ability to
					// buy stops the hold.
					Observable
						.Interval(TimeSpan.FromSeconds(BuyRepeatInterval))
						.TakeWhile(__ => Btn_Buy.IsInteractable())
						.StartWith(0)
						.TakeUntil(mouseUp)
						.Subscribe(__ =>
						{
							presenter.OnClickBuy();
						});
				}).AddTo(gameObject);

			// The cost item views come from the prefab's children once, so a cost list longer than
			// this fixed pool would run past its end. The panel was hidden above, so inactive ones count.
			costItemViewList = this.transform.GetComponentsInChildren<CostItemView>(true).ToList();
		}

		private void OnNewCost(List<CostItemModel> costs)
		{
			gameObject.SetActive(true);
			costDisposables.Clear();
			costItemViewList.ForEach(x => x.gameObject.SetActive(false));
			for (int i = 0; i < costs.Count; i++)
			{
				CostItemView view = costItemViewList[i];
				CostItemModel cost = costs[i];
				view.Img_ResourceIcon.sprite = iconService.SmallIcon(cost.Resource);
				view.gameObject.SetActive(true);
				// The reused item views outlive a cost list, so its subscriptions end when the next
				// list arrives.
				cost.Quantity.Subscribe((double qty) =>
				{
					view.Txt_Value.text = qty.CurrencyString();
				}).AddTo(costDisposables);
				cost.Color.Subscribe(x =>
				{
					view.Txt_Value.color = x;
				}).AddTo(costDisposables);

				Btn_Buy.gameObject.SetActive(true);
			}
		}
			
		private string BuyButtonText(double qty, Resources.ResourceModel resource)
		{
			// A zero or negative quantity falls back to the presenter's minimum: with qty 0 and
			// minimumBuyAmount 1, the label shows 1.
			double buyQty = qty > 0 ? qty : presenter.minimumBuyAmount;
			return string.Format(buyButtonText, buyQty.CurrencyString(), resource.ToString(buyQty));
		}

		public void OnClickClose()
		{
			presenter.OnClose();
		}
	
		private void Close ()
		{
			// This only starts the outro; the panel stays active until OnOutroFinished is called.
			Animator.SetTrigger("outro");
		}
	
		public void OnOutroFinished()
		{
			gameObject.SetActive(false);
		}
	}
}
