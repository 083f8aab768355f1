/*
 * Presents one group's medals in a recycling scroll view. The scroll rect asks for cells by index;
 * cells come from a prefab pool, are wired to the medal at that index, and go back to the pool
 * when scrolled away. WireData hands in the medals and two counters. Each change of the unlocked
 * count re-sorts the list, rewires the visible cells, and enables Claim All only while some medal
 * is unlocked. Claim All blocks input until the medal service's completion callback re-sorts the
 * list and unblocks it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
	public class PooledResourceGroupMedalPresenter : MonoBehaviour
	{
		private void Awake()
		{
			Camera mainCam = Camera.main;
			// Wider screens get more columns. Aspect 0.8 gives 3 columns of width 276, aspect 0.6
			// gives 2 columns of width 300, and below 0.56 the grid keeps its inspector settings.
			if (mainCam.aspect >= 0.75f)
			{
				this.Grid.constraintCount = 3;
				this.Grid.cellSize = new Vector2(276f, this.Grid.cellSize.y);
				return;
			}
			if (mainCam.aspect >= 0.56f)
			{
				this.Grid.constraintCount = 2;
				this.Grid.cellSize = new Vector2(300f, this.Grid.cellSize.y);
			}
		}

		public void WireData(IEnumerable<MedalModel> medals, IntReactiveProperty unlockedCount, IntReactiveProperty claimedCount)
		{
			// Keeps the label's original text as a format string. Index 0 receives the claimed
			// count and index 1 the medal total.
			this.defaultUnlocked = this.Txt_Unlocked.text;
			this.medals = medals;
			this.Btn_ClaimAll.OnClickAsObservable().Subscribe(delegate(Unit _)
			{
				this.ClaimAll();
			}).AddTo(base.gameObject);
			this.Go_ScrollView.GetObjectFromPool += this.GetFromPool;
			this.Go_ScrollView.ReturnObjectToPool += this.ReturnToPool;
			this.Go_ScrollView.totalCount = this.medals.Count<MedalModel>();
			this.CanvasGroup.interactable = true;
			this.CanvasGroup.blocksRaycasts = true;
			unlockedCount.Subscribe(delegate(int x)
			{
				this.SortMedals();
				this.RefreshCells();
				this.Btn_ClaimAll.interactable = (x > 0);
			}).AddTo(base.gameObject);
			claimedCount.SubscribeToText(this.Txt_Unlocked, (int i) => string.Format(this.defaultUnlocked, i, this.medals.Count<MedalModel>()));
			this.RefreshCells();
		}

		private void Start()
		{
			this.Inject();
			this.objectPool = new PrefabObjectPool<Transform>(this.Go_MedalPrefab, null, null, null);
			this.RefreshCells();
		}

		private void ClaimAll()
		{
			this.CanvasGroup.interactable = false;
			this.CanvasGroup.blocksRaycasts = false;
			this.PlayAudio();
			this.service.ClaimMedals(from x in this.medals
			where x.State == AwardState.Unlocked
			select x, null, null, new Action(this.OnClaimAllComplete));
		}

		private void OnClaimAllComplete()
		{
			this.SortMedals();
			this.RefreshCells();
			this.CanvasGroup.interactable = true;
			this.CanvasGroup.blocksRaycasts = true;
		}

		private void SortMedals()
		{
			// Sorting reorders the sequence but not the cells, so RefreshCells must follow for
			// each visible cell to show the medal now at its index.
			this.medals = this.medals.OrderBy((MedalModel x) => x, new PooledResourceGroupMedalPresenter.MedalComparer());
		}

		private Transform GetFromPool(int index)
		{
			// The two dictionaries map index to cell and cell to index. This lets a cell handed
			// back by the scroll rect be found and its index freed.
			Transform obj = this.objectPool.Get();
			this.visibleMedals.Add(index, obj);
			this.reverseVisibleMedals.Add(obj, index);
			obj.SetParent(this.Go_ScrollView.content, false);
			obj.gameObject.SetActive(true);
			this.WireMedalPresenter(obj, index);
			return obj;
		}

		private void ReturnToPool(Transform obj)
		{
			this.objectPool.Release(obj);
			obj.gameObject.SetActive(false);
			obj.SetParent(base.transform, false);
			int i = this.reverseVisibleMedals[obj];
			this.reverseVisibleMedals.Remove(obj);
			this.visibleMedals.Remove(i);
		}

		private void WireMedalPresenter(Transform obj, int index)
		{
			obj.GetComponent<MedalPresenter>().WireMedal(this.medals.ElementAt(index), new Action(this.PlayAudio), null);
			obj.name = this.medals.ElementAt(index).Name;
		}

		private void PlayAudio()
		{
			this.Aud_SfxSource.Play();
		}

		private void RefreshCells()
		{
			foreach (KeyValuePair<int, Transform> keyValuePair in this.visibleMedals)
			{
				this.WireMedalPresenter(keyValuePair.Value, keyValuePair.Key);
			}
		}

		public GameObject Go_MedalPrefab;

		public LoopScrollRect Go_ScrollView;

		public TextMeshProUGUI Txt_Unlocked;

		public Button Btn_ClaimAll;

		public AudioSource Aud_SfxSource;

		public CanvasGroup CanvasGroup;

		public GridLayoutGroup Grid;

		[Inject]
		private MedalService service;

		[Inject]
		private PrestigeService prestigeService;

		private IEnumerable<MedalModel> medals;

		private PrefabObjectPool<Transform> objectPool;

		private Dictionary<int, Transform> visibleMedals = new Dictionary<int, Transform>();

		private Dictionary<Transform, int> reverseVisibleMedals = new Dictionary<Transform, int>();

		private string defaultUnlocked;

		internal class MedalComparer : IComparer<MedalModel>
		{
			public int Compare(MedalModel left, MedalModel right)
			{
				// Both medals need at least one unlock condition, since only the first is
				// compared. The order is unlocked first, then medals in neither state, then
				// claimed; for example, unlocked against claimed returns -1 from the first block.
				ConditionModel rightCondition = right.UnlockConditions[0];
				ConditionModel leftCondition = left.UnlockConditions[0];
				if (left.State != right.State || left.State != AwardState.Unlocked)
				{
					if (left.State == AwardState.Unlocked)
					{
						return -1;
					}
					if (right.State == AwardState.Unlocked)
					{
						return 1;
					}
				}
				// When both medals share a state, neither state block returns, and the tie is
				// broken by condition type.
				if (left.State != right.State || left.State != AwardState.Claimed)
				{
					if (left.State == AwardState.Claimed)
					{
						return 1;
					}
					if (right.State == AwardState.Claimed)
					{
						return -1;
					}
				}
				if (leftCondition.ConditionType > rightCondition.ConditionType)
				{
					return 1;
				}
				if (leftCondition.ConditionType < rightCondition.ConditionType)
				{
					return -1;
				}
				// Only ResourceQuantity conditions are ordered further, by resource Order and then
				// by threshold. Other conditions of the same type compare equal.
				if (leftCondition.ConditionType != ConditionModel.EConditionType.ResourceQuantity)
				{
					return 0;
				}
				if (leftCondition.ResourceModel.Order > rightCondition.ResourceModel.Order)
				{
					return 1;
				}
				if (leftCondition.ResourceModel.Order < rightCondition.ResourceModel.Order)
				{
					return -1;
				}
				if (leftCondition.Threshold > rightCondition.Threshold)
				{
					return 1;
				}
				if (leftCondition.Threshold < rightCondition.Threshold)
				{
					return -1;
				}
				return 0;
			}
		}
	}
}
