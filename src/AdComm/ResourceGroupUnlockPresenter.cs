/*
 * Shows unlocks as a gallery with one item per resource, each holding that resource's unclaimed
 * unlocks, along with a claimed-count label, an all-completed marker and a Claim All button.
 * WireData snapshots the unlocks, binds the label, marker and button to the count streams, and
 * builds the items. When Claim All finishes, each item is rewired with the unlocks it still has.
 * Items are matched to resource groups by position, so the grouping must yield the same groups in
 * the same order each time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Adic;
using TMPro;
using System;
using UniRx;

namespace AdComm
{
  public class ResourceGroupUnlockPresenter : MonoBehaviour
  {
    public GameObject Go_UnlockGalleryItemPrefab;
    public ScrollRect Go_ScrollView;
    public TextMeshProUGUI Txt_Unlocked;
    public GameObject Go_CompletedAll;
    public Button Btn_ClaimAll;
    public AudioSource Aud_SfxSource;

    [Inject]
    private UnlockService unlockService;

    /// <summary>
    /// Format read from Txt_Unlocked on each WireData call; {0} is the claimed count and {1} the
    /// total.
    /// </summary>
    private string defaultUnlocked;

    private UnlockModel[] unlocks;

    private List<UnlockGalleryItemView> unlockGalleryViews = new List<UnlockGalleryItemView>();

    /// <summary>
    /// Orders unlocks with nulls last and Unlocked first, then by condition type, resource Order
    /// and Threshold, all ascending. Unlike CompareMedals, Claimed gets no place of its own.
    /// Example: two Unlocked ResourceQuantity unlocks of one resource with thresholds 10 and 25
    /// return -1, keeping 10 first.
    /// </summary>
    internal class UnlockComparer : IComparer<UnlockModel>
    {
      public int Compare(UnlockModel left, UnlockModel right)
      {
        if (left == right && left == null)
        {
          return 0;
        }

        // When exactly one side is null, the null sorts after the other.
        if (left == null)
        {
          return 1;
        }

        if (right == null)
        {
          return -1;
        }

        ConditionModel leftCondition = left.UnlockConditions[0];
        ConditionModel rightCondition = right.UnlockConditions[0];

        // This block is skipped only when both are Unlocked.
        if (left.State != right.State || left.State != AwardState.Unlocked)
        {
          //If the left is claimable (unlocked), then sort it to the left.
          if (left.State == AwardState.Unlocked)
            return -1;
          //Else if the right is claimable (unlocked), then sort it to the left.
          else if (right.State == AwardState.Unlocked)
            return 1;
        }

        if (leftCondition.ConditionType > rightCondition.ConditionType)
        {
          return 1;
        }
        else if (leftCondition.ConditionType < rightCondition.ConditionType)
        {
          return -1;
        }

        // Unlocks of the same non-ResourceQuantity type get no further tie-break.
        if (leftCondition.ConditionType != ConditionModel.EConditionType.ResourceQuantity)
        {
          return 0;
        }

        if (leftCondition.ResourceModel.Order > rightCondition.ResourceModel.Order)
        {
          return 1;
        }
        else if (leftCondition.ResourceModel.Order < rightCondition.ResourceModel.Order)
        {
          return -1;
        }

        if (leftCondition.Threshold > rightCondition.Threshold)
        {
          return 1;
        }
        else if (leftCondition.Threshold < rightCondition.Threshold)
        {
          return -1;
        }

        return 0;
      }
    }

    public void WireData(IEnumerable<UnlockModel> unlocks, IntReactiveProperty unlockedCount, IntReactiveProperty claimedCount)
    {
      defaultUnlocked = Txt_Unlocked.text;
      // Copied to an array, so the total and later regrouping work on a fixed set.
      this.unlocks = unlocks.ToArray();

      Btn_ClaimAll.OnClickAsObservable().Subscribe(_ => ClaimAll()).AddTo(gameObject);

      // Example: 3 claimed out of 12 with a format of "{0}/{1}" shows "3/12". These subscriptions
      // last until the GameObject is destroyed.
      claimedCount.SubscribeToText(Txt_Unlocked, i => string.Format(defaultUnlocked, i, this.unlocks.Count())).AddTo(gameObject);
      // Shown once the claimed count reaches the number of unlocks.
      claimedCount.Select(v => v >= this.unlocks.Length).Subscribe(Go_CompletedAll.SetActive).AddTo(gameObject);

      unlockedCount.Subscribe(v => this.Btn_ClaimAll.interactable = (v > 0)).AddTo(gameObject);

      InstatiateItems();
    }

    private void Start()
    {
      this.Inject();
    }
    
    void InstatiateItems()
    {
      // Groups by the first condition's ResourceModel, so every unlock needs a first condition
      // with a resource. Groups are ordered by that resource's Order.
      var resourcesGroupedByResource = unlocks.GroupBy(u => u.UnlockConditions[0].ResourceModel).OrderBy(u => u.Key.Order);

      foreach (var resource in resourcesGroupedByResource)
      {
        var go = GameObject.Instantiate(Go_UnlockGalleryItemPrefab, Go_ScrollView.content);
        go.transform.localScale = Vector3.one;
        var view = go.GetComponent<UnlockGalleryItemView>();
        view.Btn_Claim.OnClickAsObservable().Subscribe(_ => { Aud_SfxSource.Play(); }).AddTo(go);
        // Only unlocks that are not yet claimed are handed to the item.
        view.ViewModel.WireData(resource.Where(unlock => unlock.State != AwardState.Claimed).ToList());
        // Kept in group order; OnClaimAllComplete relies on index i matching the i-th group.
        unlockGalleryViews.Add(view);
      }
    }

    private void ClaimAll()
    {
      Aud_SfxSource.Play();
      // Claims every Unlocked unlock; OnClaimAllComplete runs when the claim completes.
      unlockService.ClaimUnlocks(unlocks.Where(x => x.State == AwardState.Unlocked), null, null, OnClaimAllComplete);
    }

    private void OnClaimAllComplete()
    {
      // Repeats the grouping from InstatiateItems. GroupBy keeps first-seen order and OrderBy is
      // stable, so group i still matches unlockGalleryViews[i] as long as the set of resources is
      // unchanged.
      var resourcesGroupedByResource = unlocks.GroupBy(u => u.UnlockConditions[0].ResourceModel).OrderBy(u => u.Key.Order).ToArray();

      for (int i = 0; i < resourcesGroupedByResource.Length; i++)
      {
        unlockGalleryViews[i].ViewModel.WireData(resourcesGroupedByResource[i].Where(unlock => unlock.State != AwardState.Claimed).ToList());
      }
    }
  }
}
