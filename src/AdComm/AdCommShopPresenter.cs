/*
 * Shows a filtered set of catalog store items under a parent transform and routes their purchase
 * requests. Whenever the store service publishes a catalog, the old item subscriptions and views
 * are dropped. Each item that passes the filter then gets a view once it is active and not yet
 * purchased. A view removes itself when its item becomes purchased. Purchases the player cannot
 * afford open a modal instead of reaching the platform store.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;
using Platforms;

namespace AdComm{

	public class AdCommShopPresenter : MonoBehaviour {

		public enum FilterType{
			Id,
			Class,
			Tag
		}
		public FilterType FilterBy;
		public List<string> FilterList;

		public GameObject StoreItemPrefab;
		public GameObject StoreBundleItemPrefab;
		public Transform StoreItemParent;
		public AudioSource AudioSourceSFX;



		public GameObject Loader;


		// Inject
		[Adic.Inject]
		StoreItemService storeService;

		[Adic.Inject]
		GameModel model;

		[Adic.Inject]
		NavigationService navService;

		CompositeDisposable disposables = new CompositeDisposable();


		int initialChildren;
		void Start () {
			this.Inject();

			StoreItemParent.DestroyChildren ();
			// The count is taken after clearing, so GetStore can tell whether any item views have
			// been added since.
			initialChildren = StoreItemParent.childCount;

			storeService.StoreUpdated.Subscribe (GetStore).AddTo (gameObject);
		}

		public void OnDestroy(){
			// Dispose all store item subscriptions
			disposables.Dispose();
		}

		void GetStore(List<CatalogStoreItem> catalog) {
			Loader.gameObject.SetActive (false);
			// Clearing disposes the IsActive subscriptions of the previous catalog, so its items
			// can no longer create views.
			disposables.Clear ();

			// Destroy all catalog items
			if (StoreItemParent.childCount > initialChildren) {
				StoreItemParent.DestroyChildren ();
			}

			// Add catalog items
			foreach (CatalogStoreItem item in catalog) {
				OnStoreItemAdded (item);
			}
		}

		void OnStoreItemAdded(CatalogStoreItem item){
			if (FilterBy == FilterType.Class && !FilterList.Contains (item.CatalogItem.ItemClass))
				return;
			if (FilterBy == FilterType.Id && !FilterList.Contains (item.ItemId))
				return;

			
			// With Tag, an item passes if any of its tags is in FilterList; for example,
			// FilterList ["Gold"] and tags ["Gold","Bundle"] passes.
			if (FilterBy == FilterType.Tag && !FilterList.Intersect(item.CatalogItem.Tags).Any())
				return;

			// Only show purchasable items (for NOW)
			item.IsActive
				.Where (x => x  && !item.Purchased.Value)
				.Subscribe (_ => {
					// This runs on every true value of IsActive while the item is unpurchased.
					CreateStoreitem (item);
				}).AddTo (disposables);
		}
			
		void CreateStoreitem(CatalogStoreItem item){
			GameObject prefabType = !item.CatalogItem.Tags.Contains ("Bundle") ? StoreItemPrefab : StoreBundleItemPrefab;

			var itemHolder = GameObject.Instantiate (prefabType);
			itemHolder.transform.SetParent (StoreItemParent, false);
			// The view is named by ItemId so that OnStoreItemRemoved can find it with Find.
			itemHolder.name = item.ItemId;
			itemHolder.GetComponent<IPlatformStoreItemView> ().Init (item, ItemPurchaseRequested);

			// Bundle views are moved to the top of the list.
			if (prefabType != StoreItemPrefab)
				itemHolder.transform.SetAsFirstSibling ();

			// Destroy once the item is purchased
			item.Purchased
				.Where (x => x)
				.Subscribe (x => OnStoreItemRemoved (item))
				.AddTo (itemHolder);
		}
			
		void ItemPurchaseRequested (CatalogStoreItem item, string currency){
			// Check if item can be afforded with current currency type

			uint price = item.StoreItem.VirtualCurrencyPrices[currency];
			Resources.ResourceModel ResourceType = Resources.GetByCurrency (currency);


			// Currency "RM" skips the balance check and goes straight to the purchase.
			if (currency != "RM" && model.Resources [ResourceType].Value < price) {
				string CantAffordHeader = LocalizationService.Instance.TranslateToken ("Can't.Afford.Header");
				string CantAffordDescription = LocalizationService.Instance.TranslateToken ("Can't.Afford.Copy");
				var ask = navService.CreateModal<QuestionModal> ("Prefabs/Modals/QuestionModal", new QuestionModal.AskModel {Header = CantAffordHeader, Question = CantAffordDescription})
					.OnClick
					.Where (v => v == QuestionModal.ClickedButton.Yes)
					.Subscribe (_ => {
						// The subscription is made before CreateWindow so the new window's ready
						// event is caught once and its "Gold" panel is shown.
						navService.WindowReady.Take (1).Subscribe (x => {
							ShopPresenter sp = x.GetComponent<ShopPresenter> ();
							sp.ShowPanel ("Gold");
						}).AddTo (gameObject);

						navService.CreateWindow (UnityEngine.Resources.Load<GameObject> ("Prefabs/Store/Store"));
					});
			} else {
				// Purchase item
				storeService.PlatformStore.Purchase (item, currency, null, null);
			}
		}

		void OnStoreItemRemoved(CatalogStoreItem item){
			// Find searches only direct children by name; if none matches, nothing is destroyed.
			Transform itemView = StoreItemParent.Find (item.ItemId);
			if (itemView != null)
				Destroy(itemView.gameObject);
		}

	}
}
