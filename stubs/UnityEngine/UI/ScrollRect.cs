// Engine stand-in: ScrollRect and Scrollbar (UnityEngine.UI); the normalized positions move the content, a drag moves it within the view, and a moved content raises onValueChanged in LateUpdate.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] bool m_Inertia = true;
		[SerializeField] float m_ScrollSensitivity = 1f;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		Vector2 pointerStart;
		Vector3 contentStart, previousContent;
		bool dragging;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
		public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
		/// <summary>
		/// In this stub, velocity is only stored and zeroed. Nothing moves the content by it after
		/// a drag ends, while Unity's inertia keeps the content gliding and slowing down.
		/// </summary>
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new ScrollRectEvent()); } set { m_OnValueChanged = value; } }

		RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

		/// <summary>How much of the content the view hides on an axis, with the view's and the content's lower edges.</summary>
		float Hidden(int axis, out float viewMin, out float contentMin)
		{
			var view = viewRect;
			viewMin = view.position[axis] + view.rect.position[axis];
			contentMin = m_Content.position[axis] + m_Content.rect.position[axis];
			return m_Content.rect.size[axis] - view.rect.size[axis];
		}

		float GetNormalized(int axis)
		{
			if (m_Content == null) return 0;
			float viewMin, contentMin;
			var hidden = Hidden(axis, out viewMin, out contentMin);
			if (hidden <= 0) return viewMin > contentMin + 0.001f ? 1 : 0;
			return (viewMin - contentMin) / hidden;
		}

		void SetNormalized(float value, int axis)
		{
			if (m_Content == null) return;
			float viewMin, contentMin;
			var hidden = Mathf.Max(0, Hidden(axis, out viewMin, out contentMin));
			var p = m_Content.localPosition;
			var target = p[axis] + viewMin - value * hidden - contentMin;
			if (Mathf.Abs(p[axis] - target) < 0.01f) return;
			p[axis] = target;
			m_Content.localPosition = p;
			var v = velocity; v[axis] = 0; velocity = v;
		}

		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		public void StopMovement() { velocity = Vector2.zero; }

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			pointerStart = eventData.position;
			contentStart = m_Content.localPosition;
			dragging = true;
		}

		/// <summary>Moves the content with the pointer on the scrolling axes, kept within the view.</summary>
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			var delta = eventData.position - pointerStart;
			var p = contentStart;
			if (m_Horizontal) p.x += delta.x;
			if (m_Vertical) p.y += delta.y;
			m_Content.localPosition = p;
			// Unity's default Elastic movement lets the content overshoot the view and spring
			// back. This stub clamps it at once, as Unity's Clamped mode does, whatever movement
			// was meant.
			for (var axis = 0; axis < 2; axis++)
			{
				var n = GetNormalized(axis);
				if (n < 0 || n > 1) SetNormalized(Mathf.Clamp01(n), axis);
			}
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) dragging = false;
		}

		protected virtual void LateUpdate()
		{
			if (m_Content == null) return;
			if (m_Content.localPosition != previousContent) onValueChanged.Invoke(normalizedPosition);
			previousContent = m_Content.localPosition;
		}
	}

	/// <summary>
	/// This stub keeps only size. Unity's Scrollbar also has value, direction and onValueChanged,
	/// and can drive a ScrollRect.
	/// </summary>
	public class Scrollbar : Selectable
	{
		[SerializeField] float m_Size = 0.2f;
		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
	}
}
