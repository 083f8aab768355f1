/*
 * Widens the selected resource tab and shows only its quantity. It also restores the tabs' first
 * sibling order when currency changes or a generator unlocks. The wide width depends on the main
 * camera's aspect ratio. Tabs come from ToggleMap, whose keys ignore case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using FullInspector;

namespace AdComm
{
	[RequireComponent(typeof(ExtensionsToggleGroup))]
	public class ResourceTabGroupView : BaseBehavior
	{
		public Dictionary<string, ExtensionsToggle> ToggleMap = new Dictionary<string, ExtensionsToggle>(StringComparer.OrdinalIgnoreCase);

		private ExtensionsToggleGroup toggleGroup;
		private ReversedHorizontalLayoutGroup layoutGroup;

		private Dictionary<GameObject, int> toggleChildIndicies = new Dictionary<GameObject, int>();

		private float minWidth = 162;

		protected override void Awake()
		{
			base.Awake();

			var cam = Camera.main;

			// An aspect of 0.75 or more, such as 1.33 for 4:3 landscape, gets 555; a narrower one,
			// such as 0.56 for 9:16 portrait, gets 310.
			if(cam.aspect >= (3f/4f)) {
				minWidth = 555;
			}
			else
			{
				minWidth = 310;
			}

			toggleGroup = GetComponent<ExtensionsToggleGroup>();
			toggleGroup.onToggleGroupChanged.AddListener(OnToggleGroupChanged);
			layoutGroup = GetComponentInChildren<ReversedHorizontalLayoutGroup>();

			foreach (var toggle in ToggleMap.Values)
			{
				// Sibling indices are captured once, before anything reorders the tabs, and
				// OnCurrencyChanged reapplies them.
				toggleChildIndicies[toggle.gameObject] = toggle.transform.GetSiblingIndex();
			}

			ReplayBroker.Default.Receive<GeneratorRunnerService.GeneratorUnlockEvent>().Subscribe(__ =>
			{
				OnCurrencyChanged();
				// A newly shown tab needs the current selection's widths applied to it.
				OnToggleGroupChanged(ToggleMap.Values.FirstOrDefault(x => x.isOn));
			}).AddTo(gameObject);

			ReplayBroker.Default.Receive<CurrencyViewModel.CurrencyChangedEvent>().Subscribe(__ =>
			{
				OnCurrencyChanged();
			}).AddTo(gameObject);
		}

		private void OnDestroy()
		{
			toggleGroup.onToggleGroupChanged.RemoveListener(OnToggleGroupChanged);
		}

		private void OnToggleGroupChanged(ExtensionsToggle changed)
		{
			if (changed == null || !changed.isOn)
			{
				return;
			}
			foreach (var toggle in ToggleMap.Values)
			{
				// Inactive tabs keep whatever width they last had.
				if (toggle.isActiveAndEnabled)
				{
					toggle.GetComponent<LayoutElement>().preferredWidth = toggle == changed ? minWidth : 162;
					toggle.GetComponent<LayoutElement>().minWidth = toggle == changed ? minWidth : 162;
					toggle.GetComponent<CurrencyView>().Txt_Qty.gameObject.SetActive(toggle == changed);
				}
			}
		}

		private void OnCurrencyChanged()
		{
			layoutGroup.enabled = true;
			foreach (var kv in toggleChildIndicies)
			{
				kv.Key.transform.SetSiblingIndex(kv.Value);
			}
		}
	}
}
