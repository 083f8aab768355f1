/*
 * Shows a panel of HacksItemView entries and a hard reset button, visible only while the latest
 * HacksEvent has Enabled set. The first enable builds a view pool, adds the item for the "comrade"
 * resource, and starts listening for currency changes. Each currency change returns every item but
 * the first to the pool and adds one item per resource in the changed group.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;
using Adic;
using AdComm.Command;

namespace AdComm
{
  public class ResourceHacksCollectionPresenter : MonoBehaviour
  {
    [Inject] private GameModel model;
    [Inject] private IconService iconService;
    [Inject] private HardResetConfirmCommand hardResetCommand;
    
    public GameObject HacksItemPresenterPrefab;
    public RectTransform Trn_Container;
    public Button Btn_HardReset;

    /// <summary>
    /// Set after the first enable, so the pool and the currency subscription are created only once.
    /// </summary>
    private bool initialized;
    private PrefabObjectPool<HacksItemView> hacksItemPresenterPool;
        
    void Start()
    {
      this.Inject();
      
      // StartWith(false) keeps the panel hidden until a hacks event arrives; the event's flag then
      // shows or hides it.
      ReplayBroker.Default.Receive<HacksEvent>().Select(evt => evt.Enabled).StartWith(false).Subscribe(OnHacksEvent).AddTo(gameObject);
      Btn_HardReset.onClick.AsObservable().Subscribe(_ => OnHardReset());
    }

    void OnHacksEvent(bool hacksEnabled)
    {
      gameObject.SetActive(hacksEnabled);
      if (hacksEnabled && !initialized)
      {
        // The release action hides a view, detaches it and resets its scale; the other two hooks
        // are null.
        hacksItemPresenterPool = new PrefabObjectPool<HacksItemView>(
          HacksItemPresenterPrefab,
          null,
          view =>
          {
            view.gameObject.SetActive(false);
            view.transform.SetParent(null);
            view.transform.localScale = Vector3.one;
          }, null);
        
        AddResourceHackItem(Resources.Get("comrade"));
        ReplayBroker.Default.Receive<CurrencyViewModel.CurrencyChangedEvent>().Subscribe(e=>OnCurrencyChanged(e.ResourceGroup)).AddTo(gameObject);
        initialized = true;
      }
    }

    void OnCurrencyChanged(string resourceGroup)
    {
      // Walks backwards and stops before child 0, so the first item is kept. Going backwards
      // matters because released views are detached, which shifts the indices of later children.
      for (int i = Trn_Container.childCount - 1; i >= 1; i--)
      {
        var hacksItemView = Trn_Container.GetChild(i).GetComponent<HacksItemView>();
        // Children without a HacksItemView are left in place.
        if (hacksItemView != null)
          hacksItemPresenterPool.Release(hacksItemView);
      }

      // Adds one item per resource in the changed group, taken from the model's resource keys.
      var resources = model.Resources.Keys.Where(res => res.Group == resourceGroup);
      foreach (var resource in resources)
      {
        AddResourceHackItem(resource);
      }
    }

    void AddResourceHackItem(Resources.ResourceModel resource)
    {
      Sprite icon = iconService.SmallIcon(resource);
      HacksItemView hacksItemPresenter = hacksItemPresenterPool.Get();
      // Parenting appends the view as the last child, and the scale is reset after the
      // reparenting.
      hacksItemPresenter.transform.SetParent(Trn_Container);
      hacksItemPresenter.transform.localScale = Vector3.one;
      // Binds the view to the model's entry for this resource.
      hacksItemPresenter.Init(icon, model.Resources[resource]);
      hacksItemPresenter.gameObject.SetActive(true);
    }

    void OnHardReset()
    {
      hardResetCommand.Execute();
    }
  }
}
