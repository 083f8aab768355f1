using Fungus;
using TMPro;

namespace AdComm.Extension.Fungus
{
	/// <summary>
	/// Highlight an object
	/// </summary>
	[CommandInfo("AdComm",
				 "Highlight",
				 "Highlight an object")]
	[UnityEngine.AddComponentMenu("")]
	public class AdcommHighlight : global::Fungus.Command
	{
		// Class to store the RectTransform reference and scale to return the element to it's on screen position and original scale
		class HighlightData
		{
			public UnityEngine.Transform Child;
			public UnityEngine.Transform Parent;
			public UnityEngine.Vector3   Scale;
			public int                   SiblingIndex;
			public UnityEngine.GameObject Arrow;
		}

		public enum Arrow
		{
			None,
			Top,
			Right,
			Bottom,
			Left,
		}

		public bool IsHighlight;
		public string Object;
		public bool Interactable;
		public int Child = -1;
		public float ScaleTargetFactor = 1.0f;
		public bool Pulse;
		public bool MaintainCanvasOnRemoveHighlight;
		public bool DirtyText; //HACK for fungus bug

		public Arrow ArrowPosition; 

		// if it fails, attempt to find once (new to latest screen)
		private bool failedOnce = false;

		UnityEngine.Canvas canvas;
		UnityEngine.UI.GraphicRaycaster rayCaster;

		/// <summary>
		/// Retries a missing target once, one second later through Invoke. A second miss only logs
		/// and returns without Continue, so the flowchart stays on this step.
		/// </summary>
		public override void OnEnter()
		{
			// find the element by key string
			UnityEngine.GameObject target = TutorialTarget.Get(Object, true);
			if(null == target)
			{
				if(failedOnce)
				{
					UnityEngine.Debug.LogErrorFormat("Unable to find TutorialTarget [{0}] for tutorial [{1}], step [{2}].  Giving up.", Object, GetFlowchart().name, CommandIndex);
				}
				else
				{
					UnityEngine.Debug.LogErrorFormat("Unable to find TutorialTarget [{0}] for tutorial [{1}], step [{2}].  Retrying in 1 second.", Object, GetFlowchart().name, CommandIndex);
					failedOnce = true;
					Invoke("OnEnter", 1);
				}
				return;
			}
			failedOnce = false;

			// Child is an index into the found object's direct children. The default of -1 keeps
			// the found object itself.
			if(Child >= 0)
			{
				target = target.transform.GetChild(Child).gameObject;
			}

			if(IsHighlight)
			{
				HighlightObject(target, Interactable, Pulse, ArrowPosition);
			}
			else
			{
				RemoveHighlight(target);
			}

			//HACK: for fungus that doesn't update text properly;  shouldn't need this after updating fungus
			if(DirtyText)
			{
				TextMeshProUGUI text = target.GetComponent<TextMeshProUGUI>();
				if(null != text)
				{
					// Appending a space and trimming it again reassigns the text, which makes
					// TextMeshPro redraw it without changing the visible string.
					text.text += " ";
					text.text = text.text.Trim();
				}
			}

			Continue();
		}

		/// <summary>
		/// Reverses HighlightObject. The arrow is found by its "Arrow" tag rather than through the
		/// target, so each call removes the first tagged arrow found.
		/// </summary>
		private void RemoveHighlight(UnityEngine.GameObject target)
		{
			// find unity component and remove, destroy it.
			UnityEngine.GameObject arrow = UnityEngine.GameObject.FindGameObjectWithTag("Arrow");
			if(null != arrow)
			{
				UnityEngine.Object.Destroy(arrow);
			}

			rayCaster = target.GetComponent<UnityEngine.UI.GraphicRaycaster>();
			if(null != rayCaster)
			{
				UnityEngine.Object.Destroy(rayCaster);
			}

			canvas = target.GetComponent<UnityEngine.Canvas>();
			if(null != canvas)
			{
				// Keeping the canvas lowers its sorting order from 500 to 1 instead of removing
				// the override.
				if(MaintainCanvasOnRemoveHighlight)
				{
					canvas.sortingOrder = 1;
				}
				else
				{
					canvas.overrideSorting = false;
					UnityEngine.Object.Destroy(canvas);
				}
			}

			// Dividing by the same factor HighlightObject multiplied by restores the scale. For
			// example, 1 * 1.25 / 1.25 = 1. The factor must not be 0.
			target.transform.localScale /= ScaleTargetFactor;
			ToggleScrollRect(target, true);
		}

		/// <summary>
		/// A nested Canvas with overrideSorting at order 500 draws the target above the surrounding
		/// UI. The GraphicRaycaster lets that canvas still receive clicks.
		/// </summary>
		private void HighlightObject(UnityEngine.GameObject target, bool interactable, bool pulse, Arrow arrow)
		{
			// get the target RectTransform
			UnityEngine.RectTransform tutorialArrowTarget = target.GetComponent<UnityEngine.RectTransform>();

			// remember what things are so we can put them back
			HighlightData highlightData = new HighlightData
			{
				Child = tutorialArrowTarget,
				Parent = tutorialArrowTarget.parent,
				Scale = tutorialArrowTarget.localScale,
				SiblingIndex = tutorialArrowTarget.GetSiblingIndex(),
			};

			// get and setup the overrides
			canvas = target.GetComponent<UnityEngine.Canvas>();
			if(null == canvas)
			{
				canvas = target.AddComponent<UnityEngine.Canvas>();
			}

			rayCaster = target.GetComponent<UnityEngine.UI.GraphicRaycaster>();
			if(null == rayCaster)
			{
				rayCaster = target.AddComponent<UnityEngine.UI.GraphicRaycaster>();
			}

			// set scale to AR
			target.transform.localScale *= ScaleTargetFactor;

			// set canvas values
			if(null != canvas)
			{
				canvas.overrideSorting = true;
				canvas.sortingOrder = 500;
			}
			// Disables the enclosing scroll view so the highlighted element cannot be scrolled
			// away while the highlight is shown.
			ToggleScrollRect(target, false);

			if(arrow != Arrow.None)
			{
				//instantiate arrow
				ShowArrow(tutorialArrowTarget, arrow, highlightData);
			}
		}

		private void ShowArrow(UnityEngine.RectTransform rect, Arrow arrowPos, HighlightData highlightData)
		{
			// get a reference for the prefab
			UnityEngine.GameObject arrowPrefab = UnityEngine.Resources.Load("Prefabs/TutorialArrow") as UnityEngine.GameObject;
			UnityEngine.GameObject arrow = UnityEngine.Object.Instantiate(arrowPrefab) as UnityEngine.GameObject;
			UnityEngine.RectTransform tutorialArrowRect = arrow.GetComponent<UnityEngine.RectTransform>();
			UnityEngine.Transform tutorialArrow = arrow.transform.GetChild(0);
			UnityEngine.Animator tutorialArrowAnimator = tutorialArrow.GetComponent<UnityEngine.Animator>();

			highlightData.Arrow = arrow;

			// Make the arrow a child of target
			arrow.transform.SetParent(rect, false);
			// The arrow is parented under the scaled target, so 1/factor cancels that scale. For
			// example, factor 2 gives the arrow a local scale of 0.5, which stays at size 1 on
			// screen.
			arrow.transform.localScale = UnityEngine.Vector3.one / ScaleTargetFactor;

			// move it to the correct position based on type
			switch(arrowPos)
			{
				// Anchors the arrow to the midpoint of the matching edge. The animator trigger
				// names must match these enum names.
				case Arrow.Top:
					tutorialArrowRect.anchorMin = tutorialArrowRect.anchorMax = new UnityEngine.Vector2(0.5f, 1);
					tutorialArrowAnimator.SetTrigger("Top");
					break;
				case Arrow.Right:
					tutorialArrowRect.anchorMin = tutorialArrowRect.anchorMax = new UnityEngine.Vector2(1, 0.5f);
					tutorialArrowAnimator.SetTrigger("Right");
					break;
				case Arrow.Bottom:
					tutorialArrowRect.anchorMin = tutorialArrowRect.anchorMax = new UnityEngine.Vector2(0.5f, 0);
					tutorialArrowAnimator.SetTrigger("Bottom");
					break;
				case Arrow.Left:
					tutorialArrowRect.anchorMin = tutorialArrowRect.anchorMax = new UnityEngine.Vector2(0, 0.5f);
					tutorialArrowAnimator.SetTrigger("Left");
					break;
			}
		}

		/// <summary>
		/// Only the nearest ScrollRect is toggled, or a LoopScrollRect if there is none.
		/// GetComponentInParent also returns a component on the target itself, and such a scroll is
		/// skipped.
		/// </summary>
		private void ToggleScrollRect(UnityEngine.GameObject target, bool enabled)
		{
			UnityEngine.UI.ScrollRect scroll = target.GetComponentInParent<UnityEngine.UI.ScrollRect>();
			if(null != scroll && target.gameObject != scroll.gameObject)
			{
				scroll.enabled = enabled;
				return;
			}

			UnityEngine.UI.LoopScrollRect loopScroll = target.GetComponentInParent<UnityEngine.UI.LoopScrollRect>();
			if(null != loopScroll && target.gameObject != loopScroll.gameObject)
			{
				loopScroll.enabled = enabled;
				return;
			}
		}

		/// <summary>
		/// Returns a summary that is shown in the command list
		/// </summary>
		public override string GetSummary()
		{
			// A factor of exactly 1 adds no scale text to the summary.
			string sizeStr = string.Empty;

			if(ScaleTargetFactor > 1)
			{
				sizeStr = string.Format("with scale {0} of {1}", IsHighlight ? "up" : "back down", ScaleTargetFactor);
			}
			else if(ScaleTargetFactor < 1)
			{
				sizeStr = string.Format("with scale {0} of {1}", IsHighlight ? "back up" : "down", ScaleTargetFactor);
			}

			return string.Format("{0} {1} {2}", IsHighlight ? "Highlight" : "Unhighlight",
							  	Object,
							  	sizeStr
				);
		}

		/// <summary>
		/// Command color in command inspector.
		/// </summary>
		public override UnityEngine.Color GetButtonColor()
		{
			return new UnityEngine.Color32(235, 191, 217, 255);
		}
	}
}
