using Adic;
using Platforms;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
	// Token: 0x020000D3 RID: 211
	public class BundleModal : ModalBase
	{
		// Token: 0x06000657 RID: 1623 RVA: 0x000268CA File Offset: 0x00024ACA
		private void Start()
		{
			Btn_Close.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
		}

		// Token: 0x06000658 RID: 1624 RVA: 0x000268E8 File Offset: 0x00024AE8
		public override void Init(params object[] args)
		{
			base.Init(args);
			this.Inject();
			// Any other argument count leaves the bundle view uninitialised, and the modal still
			// shows with its close button.
			if (args.Length == 1)
			{
				var item = args[0] as CatalogStoreItem;
				StoreBundleView.Init(item, OnClick);
			}
		}

		// Token: 0x06000659 RID: 1625 RVA: 0x0002691A File Offset: 0x00024B1A
		private void OnClick(CatalogStoreItem item, string currency)
		{
			// No failure callback is passed, so a failed purchase leaves the modal open.
			platformStore.Purchase(item, currency, OnSuccess, null);
		}

		// Token: 0x0600065A RID: 1626 RVA: 0x0002692A File Offset: 0x00024B2A
		private void OnSuccess(PurchaseEvent ev)
		{
			// The modal closes only when the store reports success.
			CloseModal(Unit.Default);
		}

		// Token: 0x04000311 RID: 785
		public StoreBundleView StoreBundleView;

		// Token: 0x04000312 RID: 786
		public Button Btn_Close;

		// Token: 0x04000313 RID: 787
		[Inject]
		private IPlatformStore platformStore;
	}
}
