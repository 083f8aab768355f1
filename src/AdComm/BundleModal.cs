/*
 * Modal that shows one store bundle and closes after a successful purchase or a press of the close
 * button. Init hands the item and a purchase callback to the bundle view, which calls back with
 * the chosen currency.
 */
using Adic;
using Platforms;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
	public class BundleModal : ModalBase
	{
		private void Start()
		{
			Btn_Close.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
		}

		public override void Init(params object[] args)
		{
			base.Init(args);
			this.Inject();
			// With any other argument count, the bundle view is never initialized.
			if (args.Length == 1)
			{
				var item = args[0] as CatalogStoreItem;
				StoreBundleView.Init(item, OnClick);
			}
		}

		private void OnClick(CatalogStoreItem item, string currency)
		{
			platformStore.Purchase(item, currency, OnSuccess, null);
		}

		private void OnSuccess(PurchaseEvent ev)
		{
			CloseModal(Unit.Default);
		}

		public StoreBundleView StoreBundleView;

		public Button Btn_Close;

		[Inject]
		private IPlatformStore platformStore;
	}
}
