/*
 * Builds and keeps sorted a scrolling list of medal views, split into an unclaimed section and a
 * claimed section with a header over each. WireData hands in the medal list and an unlocked-count
 * stream. Each value of that stream, and each finished claim, re-partitions the medals, adds or
 * removes headers, and reorders the views by CompareMedals. Missing views are not built on the
 * spot: they are queued as creation requests and built a few per frame by a coroutine, and later
 * re-sorts update where a queued view will land. Views are kept and reused across WireData calls,
 * keyed by their MedalModel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Adic;
using UnityEngine.UI;
using TMPro;
using UniRx;
using UnityEngine.EventSystems;
using StaticHeader;

namespace AdComm
{
  public class ResourceGroupMedalPresenter : MonoBehaviour
  {
    [Header("Container")]
    public Transform ListContent;

    [Header("Header")]
    public ListSectionHeaderView ListSectionHeaderView;

    [Header("Prefabs")]
    public GameObject MedalPrefab;
    public GameObject HeaderPrefab;
    
    [Header("Misc")]
    public TextMeshProUGUI Txt_Unlocked;
    public Button Btn_ClaimAll;
    public AudioSource Aud_SfxSource;
    public CanvasGroup CanvasGroup;
    public ScrollRect scrollRect;

    [Inject] MedalService service;
    [Inject] private PrestigeService prestigeService;

    /// <summary>
    /// Number of coroutine passes between frame yields. With 3, the first frame builds two views
    /// and each later frame builds three, because the counter is incremented before it is tested.
    /// </summary>
    private const int VIEW_CREATION_BATCH_SIZE = 3;

    private List<MedalModel> allMedals;
    /// <summary>
    /// Format string read from Txt_Unlocked; {0} receives the claimed count and {1} the total. It
    /// is cached because the label is later overwritten with the formatted result.
    /// </summary>
    private string unformattedUnlockCountText;
    /// <summary>
    /// The header rows exist only while their section has medals and are null otherwise. Medal
    /// views are positioned relative to them.
    /// </summary>
    private Transform claimedHeaderTransform;
    private Transform unclaimedHeaderTransform;

    /// <summary>
    /// A queued view build: the medal, plus the header and the index within its section where the
    /// view must land. Re-sorts that happen before the build rewrite the header and index.
    /// </summary>
    private class MedalCreationRequest
    {
      public MedalModel MedalModel;
      public Transform SectionHeader;
      public int SiblingIndex;
    }

    /// <summary>
    /// Holds the unlockedCount subscription. It is cleared on each WireData so only the latest
    /// stream drives the list, and it is disposed with the object.
    /// </summary>
    private CompositeDisposable disposables = new CompositeDisposable();

    //Holds a set of the unclaimed medals that are currently unlocked.
    List<MedalModel> unclaimedMedals = new List<MedalModel>();
    //Holds a set of medals that have been claimed.
    List<MedalModel> claimedMedals = new List<MedalModel>();

    /// <summary>
    /// Keeps track of particular MedalModels and their associated Views
    /// </summary>
    Dictionary<MedalModel, MedalPresenter> medalModelToPresenter = new Dictionary<MedalModel, MedalPresenter>();

    /// <summary>
    /// Keeps track of medals awaiting view creation,
    /// </summary>
    Dictionary<string, MedalCreationRequest> medalIdToCreationRequest = new Dictionary<string, MedalCreationRequest>();

    void Start()
    {
      this.Inject();

      Btn_ClaimAll.OnClickAsObservable().Subscribe(_ => this.OnClaimAllClicked()).AddTo(gameObject);
    }

    void OnDestroy()
    {
      disposables.Dispose();
    }

    public void WireData(List<MedalModel> medals, IntReactiveProperty unlockedCount)
    {
      // The format is read only on the first call, because on later calls the label already holds
      // formatted text.
      if (string.IsNullOrEmpty(unformattedUnlockCountText))
      {
        unformattedUnlockCountText = Txt_Unlocked.text;
      }

      // Normalized (1,1) is the top of a vertical scroll view.
      scrollRect.normalizedPosition = Vector2.one;

      // Drops the previous stream and any pending builds, so queued requests for the old list are
      // not placed. A running build coroutine checks the queue after each yield and exits if it is
      // empty.
      disposables.Clear();
      medalIdToCreationRequest.Clear();

      //Hide (but don't destroy) the medal views that already exist.
      foreach (var entry in medalModelToPresenter)
      {
        // Views for medals in the new list are reactivated in UpdateMedalViewsAndSorting; the
        // others stay hidden.
        entry.Value.gameObject.SetActive(false);
      }

      this.allMedals = medals;

      // Undoes the lock set by OnClaimAllClicked, so a list wired while a claim is pending stays
      // usable.
      CanvasGroup.interactable = true;
      CanvasGroup.blocksRaycasts = true;

      // IntReactiveProperty emits its current value on subscribe, so the list is built at once and
      // rebuilt on every change. The count itself only gates the Claim All button.
      unlockedCount.Subscribe(x =>
      {
        this.UpdateListElemViewsAndSorting();
        Btn_ClaimAll.interactable = x > 0;

      }).AddTo(this.disposables);
    }

    private void UpdateListElemViewsAndSorting()
    {
      // Every medal that is not Claimed, locked ones included, lands in the unclaimed section.
      this.unclaimedMedals.Clear();
      this.claimedMedals.Clear();
      
      for (int i = 0; i < this.allMedals.Count; i++)
        if (this.allMedals[i].State == AwardState.Claimed)
          this.claimedMedals.Add(this.allMedals[i]);
        else
          this.unclaimedMedals.Add(this.allMedals[i]);

      // Headers must exist before views are placed, because each view's sibling index is computed
      // from its header. Unclaimed views are placed first, which pushes the claimed header down
      // before the claimed views read its index.
      this.UpdateHeaders();
      this.UpdateMedalViewsAndSorting(this.unclaimedMedals, this.unclaimedHeaderTransform);
      this.UpdateMedalViewsAndSorting(this.claimedMedals, this.claimedHeaderTransform);

      // For example, 4 claimed out of 10 with a format of "{0}/{1}" shows "4/10".
      Txt_Unlocked.text = string.Format(this.unformattedUnlockCountText, this.claimedMedals.Count, allMedals.Count);
    }

    private void UpdateMedalViewsAndSorting(List<MedalModel> medalsList, Transform sectionHeader)
    {
      // Sorts in place, so the section lists stay in display order.
      medalsList.Sort(this.CompareMedals);

      for (int j = 0; j < medalsList.Count; j++)
      {
        MedalCreationRequest medalCreationRequest;
        
        //If the medalmodel is awaiting view creation then update the associated import info (sectionheader and sibling index).
        if(medalIdToCreationRequest.TryGetValue(medalsList[j].Id, out medalCreationRequest))
        {
          medalCreationRequest.SectionHeader = sectionHeader;
          // j is the index within the section; the header's index is added when the view is
          // finally placed.
          medalCreationRequest.SiblingIndex = j;
          continue;
        }

        //If we don't already have a view created for this medal then request an asynchronous creation.
        MedalPresenter medalPresenter;
        if (!medalModelToPresenter.TryGetValue(medalsList[j], out medalPresenter))
        {
          CreateMedal(medalsList[j], sectionHeader, j);
          continue;
        }

        //Update existing medal view's sorting and state.
        medalPresenter.gameObject.SetActive(true);
        medalPresenter.OnStateChanged(medalsList[j].State);
        // Example: a header at sibling 0 and j = 2 puts the view at sibling 3, after the header
        // and the two medals ahead of it.
        medalPresenter.transform.SetSiblingIndex(sectionHeader.GetSiblingIndex() + 1 + j);
      }
    }

    private void UpdateHeaders()
    {
      if(this.unclaimedMedals.Count > 0 && unclaimedHeaderTransform == null)
      {
        unclaimedHeaderTransform = CreateHeader(LocalizationService.Instance.TranslateToken("unclaimed"));
        // The unclaimed header is forced to the top. The claimed header keeps the last-child slot
        // that Instantiate gives it.
        unclaimedHeaderTransform.SetAsFirstSibling();
      }
      else if (this.unclaimedMedals.Count == 0 && unclaimedHeaderTransform != null)
      {
        // The label is unregistered from ListSectionHeaderView before the header is destroyed;
        // true lets the lookup find it even if it is inactive.
        ListSectionHeaderView.RemoveSubHeader(unclaimedHeaderTransform.GetComponentInChildren<TextMeshProUGUI>(true));
        Destroy(unclaimedHeaderTransform.gameObject);
        unclaimedHeaderTransform = null;
      }

      if (this.claimedMedals.Count > 0 && claimedHeaderTransform == null)
      {
        claimedHeaderTransform = CreateHeader(LocalizationService.Instance.TranslateToken("claimed"));
      }
      else if(this.claimedMedals.Count == 0 && claimedHeaderTransform != null)
      {
        ListSectionHeaderView.RemoveSubHeader(claimedHeaderTransform.GetComponentInChildren<TextMeshProUGUI>(true));
        Destroy(claimedHeaderTransform.gameObject);
        claimedHeaderTransform = null;
      }
    }

    private Transform CreateHeader(string translatedText)
    {
      Transform headerTransform = GameObject.Instantiate(HeaderPrefab, ListContent).transform;
      TextMeshProUGUI headerTxt = headerTransform.GetComponentInChildren<TextMeshProUGUI>();
      headerTxt.text = translatedText;
      headerTransform.name = translatedText;

      // The same label is passed to RemoveSubHeader when the section empties.
      ListSectionHeaderView.AddSubHeader(headerTxt);
      ListSectionHeaderView.SetSubHeaderEnabled(headerTxt, true);

      return headerTransform;
    }

    private void CreateMedal(MedalModel medalModel, Transform sectionHeader, int siblingIndex)
    {
      MedalCreationRequest request = new MedalCreationRequest()
      {
        MedalModel = medalModel,
        SectionHeader = sectionHeader,
        SiblingIndex = siblingIndex
      };
      // Dictionary.Add throws if this Id is already queued. Callers check the queue first, so only
      // two medals that share an Id would reach that case.
      medalIdToCreationRequest.Add(medalModel.Id, request);

      // Only the request that makes the queue non-empty starts the coroutine; a running coroutine
      // drains later requests in the same loop.
      if(medalIdToCreationRequest.Count == 1)
        StartCoroutine(CreatePendingMedalPresentersAsync());
    }

    IEnumerator CreatePendingMedalPresentersAsync()
    {
      MedalCreationRequest request = null;
      int iteration = 0;
      // Each pass takes one entry, the first that enumeration yields, rather than following the
      // sorted order.
      while (medalIdToCreationRequest.Count > 0)
      {
        //Iterate through leftover medal requests
        foreach (var medalRequest in medalIdToCreationRequest)
        {
          request = medalRequest.Value;
          break;//Only need the first item.
        }

        // Yields a frame every VIEW_CREATION_BATCH_SIZE passes. The queue is re-checked
        // afterwards, because WireData may have emptied it meanwhile.
        if (++iteration % VIEW_CREATION_BATCH_SIZE == 0)
          yield return null;

        //Exit when done.
        if (medalIdToCreationRequest.Count == 0)
          break;
      
        Transform medalTransform = GameObject.Instantiate(MedalPrefab, ListContent).transform;
        medalTransform.name = request.MedalModel.Name;
  
        MedalPresenter medalPresenter = medalTransform.GetComponent<MedalPresenter>();
        // The first callback only plays the sound. The second plays it and re-runs
        // UpdateListElemViewsAndSorting over all medals.
        medalPresenter.WireMedal(request.MedalModel, Aud_SfxSource.Play, () => 
        {
          Aud_SfxSource.Play();
          UpdateListElemViewsAndSorting();
        });
        medalModelToPresenter.Add(request.MedalModel, medalPresenter);
        // Uses the request's latest header and index, which re-sorts may have changed while it
        // waited.
        medalPresenter.transform.SetSiblingIndex(request.SectionHeader.GetSiblingIndex() + 1 + request.SiblingIndex);

        // The request is removed only after the presenter is registered, so the medal is never
        // absent from both dictionaries.
        medalIdToCreationRequest.Remove(request.MedalModel.Id);
      }
    }

    private void OnClaimAllClicked()
    {
      // Blocks all input on the list until OnClaimAllComplete turns it back on.
      CanvasGroup.interactable = false;
      CanvasGroup.blocksRaycasts = false;

      Aud_SfxSource.Play();
      // Only Unlocked medals are claimed; locked and already claimed ones are skipped.
      service.ClaimMedals(allMedals.Where(x => x.State == AwardState.Unlocked), null, null, OnClaimAllComplete);
    }

    void OnClaimAllComplete()
    {
      // Re-sorts so that newly claimed medals move into the claimed section.
      this.UpdateListElemViewsAndSorting();

      CanvasGroup.interactable = true;
      CanvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Handles the logic to sort the medals.
    /// </summary>
    public int CompareMedals(MedalModel left, MedalModel right)
    {
      // Only the first unlock condition is compared, so every medal needs at least one.
      ConditionModel leftCondition = left.UnlockConditions[0];
      ConditionModel rightCondition = right.UnlockConditions[0];

      // This block is skipped only when both medals are Unlocked; otherwise an Unlocked medal goes
      // first. Example: a Claimed left and an Unlocked right return 1.
      if(left.State != right.State || left.State != AwardState.Unlocked)
      {
        if (left.State == AwardState.Unlocked)
          return -1;
        //Else if the right is claimable (unlocked), then sort it to the left.
        else if (right.State == AwardState.Unlocked)
          return 1;
      }


      // In the same way, Claimed medals go last unless both are Claimed, giving the order
      // Unlocked, then any other state, then Claimed.
      if (left.State != right.State || left.State != AwardState.Claimed)
      {
        if (left.State == AwardState.Claimed)
          return 1;
        else if(right.State == AwardState.Claimed)
          return -1;
      }


      if (leftCondition.ConditionType > rightCondition.ConditionType)
      {
        return 1;
      }
      else if (leftCondition.ConditionType < rightCondition.ConditionType)
      {
        return -1;
      }

      // Medals with the same non-ResourceQuantity type compare equal. List.Sort is not stable, so
      // such medals may swap places between sorts.
      if (leftCondition.ConditionType != ConditionModel.EConditionType.ResourceQuantity)
      {
        return 0;
      }

      // Ties are broken by resource Order, then by Threshold, both ascending. Example: the same
      // resource with thresholds 100 and 50 puts 50 first.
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
}
