// Engine stand-in: the auto layout components (LayoutElement, LayoutGroup and its horizontal, vertical and grid kinds, LayoutUtility, RectOffset); they lay out children when their methods are called, the engine runs no layout pass.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	/// <summary>
	/// This stub has no four-argument constructor (left, right, top, bottom), unlike Unity's
	/// RectOffset, so offsets must be set through the properties.
	/// </summary>
	[Serializable]
	public class RectOffset
	{
		[SerializeField] int m_Left, m_Right, m_Top, m_Bottom;
		public int left { get { return m_Left; } set { m_Left = value; } }
		public int right { get { return m_Right; } set { m_Right = value; } }
		public int top { get { return m_Top; } set { m_Top = value; } }
		public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
		public int horizontal { get { return m_Left + m_Right; } }
		public int vertical { get { return m_Top + m_Bottom; } }
	}
}

namespace UnityEngine.UI
{
	/// <summary>Overrides the sizes a layout group reads for this object; -1 leaves a size unset.</summary>
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
		public bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
		public float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
		public float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
		public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
		public float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
		public float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
	}

	/// <summary>An object's layout sizes: its enabled LayoutElements' values, else the totals its own layout group computed, else 0.</summary>
	public static class LayoutUtility
	{
		/// <summary>
		/// Unity picks among all layout-element components, including Image and Text, by
		/// layoutPriority. This stub reads only LayoutElement and LayoutGroup, and the last enabled
		/// LayoutElement with a value of 0 or more wins. So an Image or Text with no LayoutElement
		/// measures 0 here, not its preferred size.
		/// </summary>
		static float Get(RectTransform rect, Func<LayoutElement, float> element, Func<LayoutGroup, float> group)
		{
			float value = -1;
			foreach (var e in rect.GetComponents<LayoutElement>())
				if (e.isActiveAndEnabled && element(e) >= 0) value = element(e);
			if (value >= 0) return value;
			var g = rect.GetComponent<LayoutGroup>();
			return g != null && g.isActiveAndEnabled ? group(g) : 0;
		}
		public static float GetMinSize(RectTransform rect, int axis)
		{
			return Get(rect, e => axis == 0 ? e.minWidth : e.minHeight, g => g.GetTotalMinSize(axis));
		}
		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			return Mathf.Max(GetMinSize(rect, axis), Get(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight, g => g.GetTotalPreferredSize(axis)));
		}
		public static float GetFlexibleSize(RectTransform rect, int axis)
		{
			return Get(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight, g => g.GetTotalFlexibleSize(axis));
		}
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
		readonly List<RectTransform> children = new List<RectTransform>();
		Vector2 totalMin, totalPreferred, totalFlexible;

		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
		protected RectTransform rectTransform { get { return transform as RectTransform; } }
		protected List<RectTransform> rectChildren { get { return children; } }

		/// <summary>Gathers the active child rects that take part in the layout.</summary>
		public virtual void CalculateLayoutInputHorizontal()
		{
			children.Clear();
			foreach (Transform t in transform)
			{
				var rt = t as RectTransform;
				if (rt == null || !rt.gameObject.activeInHierarchy) continue;
				var e = rt.GetComponent<LayoutElement>();
				if (e == null || !e.isActiveAndEnabled || !e.ignoreLayout) children.Add(rt);
			}
		}
		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		protected internal float GetTotalMinSize(int axis) { return totalMin[axis]; }
		protected internal float GetTotalPreferredSize(int axis) { return totalPreferred[axis]; }
		protected internal float GetTotalFlexibleSize(int axis) { return totalFlexible[axis]; }
		protected void SetLayoutInputForAxis(float min, float preferred, float flexible, int axis)
		{
			totalMin[axis] = min; totalPreferred[axis] = preferred; totalFlexible[axis] = flexible;
		}

		/// <summary>Where a block of the given size starts on an axis: after the leading padding, shifted into the free space by the child alignment.</summary>
		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			var required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
			var surplus = rectTransform.rect.size[axis] - required;
			var alignment = axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
			return (axis == 0 ? padding.left : padding.top) + surplus * alignment;
		}

		/// <summary>Places a child at pos from the top-left corner with the given size along the axis.</summary>
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			if (rect == null) return;
			rect.anchorMin = rect.anchorMax = Vector2.up;
			var sizeDelta = rect.sizeDelta; sizeDelta[axis] = size; rect.sizeDelta = sizeDelta;
			var p = rect.anchoredPosition;
			p[axis] = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1 - rect.pivot.y);
			rect.anchoredPosition = p;
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		/// <summary>
		/// This stub has no childControlWidth, childControlHeight or childScale flags, unlike
		/// Unity. SetChildrenAlongAxis always resizes the children, as Unity does only when the
		/// control flags are on.
		/// </summary>
		[SerializeField] protected float m_Spacing;
		[SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;
		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
		public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }

		/// <summary>Totals the children's sizes on an axis: summed with spacing along the layout, the largest across it.</summary>
		protected void CalcAlongAxis(int axis, bool isVertical)
		{
			float pad = axis == 0 ? padding.horizontal : padding.vertical, min = pad, preferred = pad, flexible = 0;
			var along = isVertical == (axis == 1);
			for (var i = 0; i < rectChildren.Count; i++)
			{
				var child = rectChildren[i];
				var cMin = LayoutUtility.GetMinSize(child, axis);
				var cPreferred = LayoutUtility.GetPreferredSize(child, axis);
				var cFlexible = LayoutUtility.GetFlexibleSize(child, axis);
				if (axis == 0 ? childForceExpandWidth : childForceExpandHeight) cFlexible = Mathf.Max(cFlexible, 1);
				if (along)
				{
					var gap = i > 0 ? spacing : 0;
					min += cMin + gap; preferred += cPreferred + gap; flexible += cFlexible;
				}
				else
				{
					min = Mathf.Max(cMin + pad, min); preferred = Mathf.Max(cPreferred + pad, preferred); flexible = Mathf.Max(cFlexible, flexible);
				}
			}
			SetLayoutInputForAxis(min, Mathf.Max(min, preferred), flexible, axis);
		}

		/// <summary>Sizes and places the children on an axis, in order along the layout, each across it.</summary>
		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			var size = rectTransform.rect.size[axis];
			var inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
			if (isVertical != (axis == 1))
			{
				foreach (var child in rectChildren)
				{
					var flexible = LayoutUtility.GetFlexibleSize(child, axis);
					if (axis == 0 ? childForceExpandWidth : childForceExpandHeight) flexible = Mathf.Max(flexible, 1);
					var childSize = Mathf.Clamp(inner, LayoutUtility.GetMinSize(child, axis), flexible > 0 ? size : LayoutUtility.GetPreferredSize(child, axis));
					SetChildAlongAxis(child, axis, GetStartOffset(axis, childSize), childSize);
				}
				return;
			}
			float pos = axis == 0 ? padding.left : padding.top;
			if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
				pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
			var lerp = GetTotalMinSize(axis) == GetTotalPreferredSize(axis) ? 0 : Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
			var perFlexible = size > GetTotalPreferredSize(axis) && GetTotalFlexibleSize(axis) > 0 ? (size - GetTotalPreferredSize(axis)) / GetTotalFlexibleSize(axis) : 0;
			foreach (var child in rectChildren)
			{
				var flexible = LayoutUtility.GetFlexibleSize(child, axis);
				if (axis == 0 ? childForceExpandWidth : childForceExpandHeight) flexible = Mathf.Max(flexible, 1);
				var childSize = Mathf.Lerp(LayoutUtility.GetMinSize(child, axis), LayoutUtility.GetPreferredSize(child, axis), lerp) + flexible * perFlexible;
				SetChildAlongAxis(child, axis, pos, childSize);
				pos += childSize + spacing;
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, false); }
		public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
		public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
	}

	/// <summary>Cells of cellSize, constraintCount columns per row, filled left to right and top to bottom.</summary>
	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] Vector2 m_Spacing;
		[SerializeField] int m_ConstraintCount = 2;
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }

		/// <summary>
		/// Unity's GridLayoutGroup has startCorner, startAxis and a constraint whose default,
		/// Flexible, fits as many columns as the width allows. This stub always treats
		/// constraintCount as a fixed column count, filled from the top-left, row by row.
		/// </summary>
		int Lines(int axis) { var n = rectChildren.Count; return axis == 0 ? Math.Min(n, constraintCount) : (n + constraintCount - 1) / constraintCount; }
		float Size(int axis) { var lines = Lines(axis); return (axis == 0 ? padding.horizontal : padding.vertical) + lines * cellSize[axis] + Math.Max(0, lines - 1) * spacing[axis]; }
		public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); SetLayoutInputForAxis(Size(0), Size(0), 0, 0); }
		public override void CalculateLayoutInputVertical() { SetLayoutInputForAxis(Size(1), Size(1), 0, 1); }
		public override void SetLayoutHorizontal() { SetCells(0); }
		public override void SetLayoutVertical() { SetCells(1); }
		void SetCells(int axis)
		{
			var start = GetStartOffset(axis, Size(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
			for (var i = 0; i < rectChildren.Count; i++)
			{
				var line = axis == 0 ? i % constraintCount : i / constraintCount;
				SetChildAlongAxis(rectChildren[i], axis, start + line * (cellSize[axis] + spacing[axis]), cellSize[axis]);
			}
		}
	}
}
