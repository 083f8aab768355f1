/*
 * Keeps one tab content shown for the selected toggle in a toggle group. Depending on the target
 * type, it activates the matching GameObject, enables the matching Canvas, or pushes a string id
 * to subscribers. It applies the current selection at start, listens for changes until destroyed,
 * and can raise the selected toggle above its siblings.
 */
using System.Collections.Generic;
using FullInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class TabGroup : BaseBehavior
{
	public enum ETargetType
	{
		GameObject,
		Canvas,
		Message
	}

	public ExtensionsToggleGroup ToggleGroup;
	public ETargetType TargetType;

	[InspectorShowIf("IsGameObjectTarget")]
	public Dictionary<ExtensionsToggle, GameObject> TabPanels;

	[InspectorShowIf("IsCanvasTarget")]
	public Dictionary<ExtensionsToggle, Canvas> CanvasPanels;

	[InspectorShowIf("IsMessageTarget")]
	public Dictionary<ExtensionsToggle, string> MessageIds;

	public bool SelectedOnTop;

	[HideInInspector]
	public Subject<string> OnTabSelected = new Subject<string>();

	private void Start()
	{
		ToggleGroup.onToggleGroupChanged.AddListener(OnToggleGroupChanged);
		// Applying the current selection once makes the panels match it before any change happens.
		OnToggleGroupChanged(ToggleGroup.SelectedToggle);
	}

	private void OnDestroy()
	{
		ToggleGroup.onToggleGroupChanged.RemoveListener(OnToggleGroupChanged);
	}

	private void OnToggleGroupChanged(ExtensionsToggle toggle)
	{
		switch (TargetType)
		{
			case ETargetType.GameObject:
				foreach (var tabPanel in TabPanels)
				{
					tabPanel.Value.SetActive(false);
				}
				// The dictionary indexer throws if the toggle has no entry; every panel is already
				// hidden by then.
				TabPanels[toggle].SetActive(true);
				break;
			case ETargetType.Canvas:
				foreach (var canvas in CanvasPanels)
				{
					canvas.Value.enabled = false;
				}
				CanvasPanels[toggle].enabled = true;
				break;
			case ETargetType.Message:
				OnTabSelected.OnNext(MessageIds[toggle]);
				break;
		}

		if (SelectedOnTop)
			toggle.transform.SetAsLastSibling();
	}
}
