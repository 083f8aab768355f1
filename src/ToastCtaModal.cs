/*
 * A reusable toast modal that is driven by a toast view model. Init styles the banner and the main
 * button from a theme named by the view model's button key, binds the icon, header and button
 * text, and builds an item view for each current item and each item added later. The main button
 * runs the view model's action and then closes the modal. The panel's minimum height grows with
 * the number of item views, up to three, and scrolling turns on from three.
 */
using System;
using System.Linq;
using Adic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(Animator))]
public class ToastCtaModal : ModalBase
{
	public GameObject ToastCtaItemViewPrefab;
	public Transform ItemContent;
	public LayoutElement LayoutElement;
	public ScrollRect ScrollRect;

	public TextMeshProUGUI Txt_Header;
	public TextMeshProUGUI Txt_ButtonText;
	public Image Img_Banner;
	public Image Img_Icon;
	public HHButton Btn_OnClick;
	public HHButton Btn_Close;

	private AdComm.ToastViewModel viewModel;
	private const float ONE_ITEM_HEIGHT = 220f;
	private const float TWO_ITEM_HEIGHT = 440f;
	private const float THREE_ITEM_HEIGHT = 600f;
	private CompositeDisposable disposables = new CompositeDisposable();
	
	public override void Init(params object[] args)
	{
		// The first argument must be a ToastViewModel; anything else leaves this null, and the
		// lines that follow fail.
		viewModel = args[0] as AdComm.ToastViewModel;
		// The modal can be reused, so the earlier Init's subscriptions are dropped and old item
		// views are cleared at once, leaving the item count to the current items.
		disposables.Clear();
		ItemContent.DestroyChildrenImmediate();

		// The theme must exist under Resources/Themes, or reading its color fails.
		var theme = Resources.Load<HHButtonTheme>("Themes/" + viewModel.StandardButtonKey);
		Img_Banner.color = theme.DefaultColor;
		Btn_OnClick.ApplyButtonEffect(theme);
		gameObject.SetActive(true);

		Btn_OnClick.OnClickAsObservable()
		           .Subscribe(_ => {
				viewModel.OnCtaActionClicked();
				CloseModal(Unit.Default);
			   })
		           .AddTo(disposables);

		Btn_Close.OnClickAsObservable()
		         .Subscribe(CloseModal)
		         .AddTo(disposables);

		viewModel.Icon.SubscribeToImage(Img_Icon).AddTo(disposables);
		viewModel.Header.SubscribeToText(Txt_Header).AddTo(disposables);
		viewModel.ButtonCopy.SubscribeToText(Txt_ButtonText).AddTo(disposables);

		// Current items are built from a copied list, and later additions come through ObserveAdd.
		// Removals are not observed, so stale views stay until the next Init.
		viewModel.Items.ToList()
				 .ForEach(OnItemAdded);

		viewModel.Items.ObserveAdd()
				 .Select(x => x.Value)
				 .Subscribe(OnItemAdded)
				 .AddTo(disposables);

		base.Init(args);
	}

	private void OnDestroy()
	{
		disposables.Dispose();
	}

	private void OnItemAdded(AdComm.ToastViewModel.ToastItemData itemData)
	{
		var itemGo = Instantiate(ToastCtaItemViewPrefab, Vector3.zero, Quaternion.identity, ItemContent);

		if (null != itemGo)
		{
			// Putting each new view first places the newest item at the top.
			itemGo.transform.SetAsFirstSibling();

			var item = itemGo.GetComponent<ToastCtaItemView>();
			if (null != item) item.WireData(itemData);
		}

		// One view sets the height to 220 and two views to 440, both with scrolling off. Three or
		// more views keep the height at 600 and turn scrolling on.
		if (ItemContent.childCount == 1)
		{
			LayoutElement.minHeight = ONE_ITEM_HEIGHT;
			ScrollRect.enabled = false;
		}
		else if (ItemContent.childCount == 2)
		{
			LayoutElement.minHeight = TWO_ITEM_HEIGHT;
			ScrollRect.enabled = false;
		}
		else if (ItemContent.childCount >= 3)
		{
			LayoutElement.minHeight = THREE_ITEM_HEIGHT;
			ScrollRect.enabled = true;
		}
	}
}
