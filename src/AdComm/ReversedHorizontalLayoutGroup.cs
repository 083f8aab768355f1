/*
 * Lays out a horizontal group's children in reverse order, so the last child in rectChildren sits
 * at the leading edge and the first at the far end. Unity's layout system calls the two
 * CalculateLayoutInput methods, which fill the group's min, preferred and flexible totals, before
 * the two SetLayout methods. Those then read the totals in SetChildrenAlongAxis to size and place
 * each child. Along the horizontal axis children are stacked with spacing; along the vertical axis
 * each one is sized and aligned on its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
	/// <summary>
	/// Reversed horizontal layout group.
	/// NOTE: This hasn't been fully tested for other anchor options.
	/// </summary>
	[ExecuteInEditMode]
	public class ReversedHorizontalLayoutGroup : HorizontalLayoutGroup 
	{
		#region implemented abstract members of LayoutGroup

		/// <summary>
		/// Calculates the layout input horizontal.
		/// </summary>
		public override void CalculateLayoutInputHorizontal()
		{
			// The base call refreshes rectChildren, which every later step here reads.
			base.CalculateLayoutInputHorizontal();

			CalcAlongAxis(0, false);
		}

		/// <summary>
		/// Calculates the layout input vertical.
		/// </summary>
		public override void CalculateLayoutInputVertical()
		{
			CalcAlongAxis(1, false);
		}

		/// <summary>
		/// Sets the layout horizontal.
		/// </summary>
		public override void SetLayoutHorizontal()
		{
			SetChildrenAlongAxis(0, false);
		}

		/// <summary>
		/// Sets the layout vertical.
		/// </summary>
		public override void SetLayoutVertical()
		{
			SetChildrenAlongAxis(1, false);
		}

		#endregion

		/// <summary>
		/// Position child rects along axis with correct padding and spacing.
		/// </summary>
		/// <param name="axis">Axis.</param>
		/// <param name="isVertical">If set to <c>true</c> is vertical.</param>
		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			float size = rectTransform.rect.size[axis];
			// False for axis 0, so children stack horizontally; true for axis 1, where each child
			// is sized across the row.
			bool alongOtherAxis = (isVertical ^ (axis == 1));
			if (alongOtherAxis)
			{
				float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
				for (int i = 0; i < rectChildren.Count; i++)
				{
					RectTransform child = rectChildren[rectChildren.Count - i - 1];
					float min = LayoutUtility.GetMinSize(child, axis);
					float preferred = LayoutUtility.GetPreferredSize(child, axis);
					float flexible = LayoutUtility.GetFlexibleSize(child, axis);

					if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
						flexible = Mathf.Max(flexible, 1);

					// E.g. inner size 80, min 10, preferred 50: a child with no flexible size gets
					// 50, and one with a flexible size gets 80.
					float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
					float startOffset = GetStartOffset(axis, requiredSpace);
					SetChildAlongAxis(child, axis, startOffset, requiredSpace);
				}
			}
			else
			{
				float pos = (axis == 0 ? padding.left : padding.top);

				if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
					pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));

				float minMaxLerp = 0;
				// E.g. size 150, total min 100 and total preferred 200 give 0.5, halfway from each
				// child's min to its preferred size.
				if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
					minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));

				float itemFlexibleMultiplier = 0;
				if (size > GetTotalPreferredSize(axis))
				{
					// E.g. size 300, total preferred 200 and total flexible 2 give 50 extra per
					// flexible unit.
					if (GetTotalFlexibleSize(axis) > 0)
						itemFlexibleMultiplier = (size - GetTotalPreferredSize(axis)) / GetTotalFlexibleSize(axis);
				}

				for (int i = 0; i < rectChildren.Count; i++)
				{
					// Reversed index: with 3 children, i = 0 takes the last one, which is placed
					// first at pos.
					RectTransform child = rectChildren[rectChildren.Count - i - 1];
					float min = LayoutUtility.GetMinSize(child, axis);
					float preferred = LayoutUtility.GetPreferredSize(child, axis);
					float flexible = LayoutUtility.GetFlexibleSize(child, axis);

					if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
						flexible = Mathf.Max(flexible, 1);

					float childSize = Mathf.Lerp(min, preferred, minMaxLerp);
					childSize += flexible * itemFlexibleMultiplier;

					SetChildAlongAxis(child, axis, pos, childSize);

					pos += childSize + spacing;
				}
			}
		}
	}
}
