using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using UniRx;
using Adic;

namespace AdComm
{
	/// <summary>
	/// Root UI drag handler.
	/// </summary>
	public class RootUIDragHandler : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		//The scroll view(s)
		public RectTransform OutterScrollRect;
		public ScrollRect InnerScroll;

		//The max height the other rect can be based off anchor points
		public float MaxAnchorPosition;
		public float MaxAnchorPostitionIPhoneX;

		[Inject] private GameModel gameModel;

		//Scroll variables
		private Vector2 startDragPosition;
		private RectTransform InnerScrollRect;
		private ScrollSelection scroll;

		private Vector2 maxTarget;
		private Vector2 minTarget;
		private Tweener autoScrollTweener;

		//UniRX
		private BoolReactiveProperty atMax = new BoolReactiveProperty();
		private float initialMaxAnchorY;

		/// <summary>
		/// Selection of scroll rects to deal with input
		/// </summary>
		private enum ScrollSelection
		{
			na,
			inner,
			outer
		}

		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			this.Inject();

			//If IPhone X
			float screenAspect = (float)Screen.height / (float)Screen.width;
			// A height-to-width ratio of about 2.1667 picks the alternate maximum anchor. This
			// must happen before maxTarget is built below.
			if (Mathf.Abs(screenAspect - 2.1666667f) < 0.01f)
				MaxAnchorPosition = MaxAnchorPostitionIPhoneX;

			// The starting anchor is the lower clamp bound for ScrollOutter and also the minimum
			// snap target.
			initialMaxAnchorY = OutterScrollRect.anchorMax.y;
			//Cache variables and set up
			InnerScroll.enabled = false;
			InnerScrollRect = InnerScroll.GetComponent<RectTransform>();

			maxTarget = new Vector2(OutterScrollRect.anchorMax.x, MaxAnchorPosition);
			minTarget = OutterScrollRect.anchorMax;

			atMax.Subscribe(OnMaxScroll).AddTo(gameObject);

			// An external maxed request only starts the auto scroll while the panel is not already
			// at max.
			MessageBroker.Default.Receive<MaxScrollEvent>()
			.Where(ev => !atMax.Value && ev.Maxed == true)
			.Subscribe(_ =>
			{
				AutoScroll().ToObservable().StartAsCoroutine();
			   }).AddTo(gameObject);
		}

		/// <summary>
		/// Beginning of a drag.
		/// </summary>
		public void OnBeginDrag(PointerEventData data)
		{

			//If we are scrolling the inner scroll, let it handle itself
			if (scroll == ScrollSelection.inner)
				return;

			//Cache local position
			startDragPosition = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(OutterScrollRect, data.position, data.pressEventCamera, out startDragPosition);

			//Kill auto scroll if it is running
			if (autoScrollTweener != null)
				autoScrollTweener.Kill();

		}

		/// <summary>
		/// Ending drag
		/// </summary>
		public void OnEndDrag(PointerEventData data)
		{
			//Snap to nearest log when we let go of outter scroll
			if (scroll == ScrollSelection.outer)
			{
				// This is the halfway point between the rest anchor and the max anchor. Releasing
				// above it snaps up, and releasing below it snaps down.
				float centerAnchorAmt = initialMaxAnchorY + (MaxAnchorPosition - initialMaxAnchorY) / 2;

				Vector2 target = (OutterScrollRect.anchorMax.y > centerAnchorAmt) ? maxTarget : minTarget;
				autoScrollTweener = OutterScrollRect.DOAnchorMax(target, 0.3f).SetEase(Ease.OutQuad)
				.OnComplete(() =>
				{
					// The end value is set exactly so the Mathf.Approximately check in Update
					// reports atMax.
					if (target == maxTarget)
						OutterScrollRect.anchorMax = maxTarget;
				});
			}
		}

		/// <summary>
		/// Analyze and send show
		/// </summary>
		public void OnDrag(PointerEventData data)
		{
			Vector2 localPosition;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(OutterScrollRect, data.position, data.pressEventCamera, out localPosition))
				return;

			Vector2 delta = localPosition - startDragPosition;

			//Check if we should be using inner scroll
			ScrollSelection oldScroll = scroll;
			// The drag distance is divided by 10 and its sign flipped, so dragging down gives a
			// negative value.
			scroll = CheckScroll(-delta.y / 10);
			InnerScroll.enabled = scroll == ScrollSelection.inner;

			//Inner scroll is scrolling
			if (scroll == ScrollSelection.inner)
			{
				//Scroll selection has changed, manually call to handler because inner scroll was enabled in same frame that drag was occuring
				if (scroll != oldScroll)
					InnerScroll.OnBeginDrag(data);
				return;
			}
			//Outer scroll is scrolling
			else
			{
				//Switching from inner scroll, manually call outter handlers
				if (oldScroll == ScrollSelection.inner)
				{
					// Returning from the inner scroll resets the drag origin, so the outer panel
					// does not jump by the accumulated delta.
					OnBeginDrag(data);
					return;
				}
				else
				{
					//Scroll the outer rect
					ScrollOutter(-delta.y / 10);
				}
			}
		}

		/// <summary>
		/// Checks which scroll element should be scrolled
		/// </summary>
		/// <returns>The scroll.</returns>
		private ScrollSelection CheckScroll(float delta)
		{
			ScrollSelection select = ScrollSelection.na;
			Rect innerScrollContentRect = InnerScroll.content.rect;

			//The inner scroll content height is less than the height of the inner scroll's viewport
			if (innerScrollContentRect.height <= InnerScrollRect.rect.height)
			{
				select = ScrollSelection.outer;
			}
			else
			{
				//When the outter scroll is at max it can be scrolled
				if (OutterScrollRect.anchorMax.y >= MaxAnchorPosition)
				{
					//The inner scroll view is scrolling
					if (scroll == ScrollSelection.inner)
					{
						//When we are at top of inner scroll content, switch back to the outer
						if (InnerScroll.verticalNormalizedPosition >= 1)
						{
							select = ScrollSelection.outer;
						}
						//Still scrolling within the inner scroll
						else
						{
							select = ScrollSelection.inner;
						}
					}
					//The outter scroll view is scrolling/or no scrolling has happened yet, start inner scroll
					else
					{
						//Finger dragged towards the bottom of the screen
						if (delta < 0)
						{
							select = ScrollSelection.inner;
						}
						//Dragging towards top, scroll the outer scroll
						else
						{
							select = ScrollSelection.outer;
						}
					}
				}
				//Max outer scroll not reached
				else
				{
					select = ScrollSelection.outer;
				}
			}
			return select;
		}

		/// <summary>
		/// Auto load the max scroll automatically
		/// </summary>
		/// <returns>The scroll.</returns>
		private System.Collections.IEnumerator AutoScroll()
		{
			float delta = 0;
			// One step a frame, so Update can report atMax between steps. The delta shrinks by 0.05
			// per step and stops at -5, or sooner once atMax turns true.
			while (!atMax.Value && delta > -5)
			{
				delta -= 0.05f;
				ScrollOutter(delta);
				yield return null;
			}
		}

		/// <summary>
		/// Scroll the outer rect transform and normalize to max position
		/// </summary>
		/// <param name="delta">Delta.</param>
		private void ScrollOutter(float delta)
		{
			// Moving the outer panel is allowed only while this flag equals 1; otherwise the drag
			// has no effect.
			if(gameModel.Flags["FTUE_TVButtonsActive"] == GameModel.FLAG_ON)
			{
				// deactivate inner scroll temporary
				InnerScroll.enabled = false;
				// The delta is divided by 100 again and the result clamped between the starting
				// anchor and the max anchor.
				OutterScrollRect.anchorMax = new Vector2(OutterScrollRect.anchorMax.x, Mathf.Clamp(OutterScrollRect.anchorMax.y - delta / 100, initialMaxAnchorY, MaxAnchorPosition));
			}
				
		}

		/// <summary>
		/// Updates at max scroll.
		/// </summary>
		private void Update()
		{
			// atMax is a reactive property, so OnMaxScroll publishes only when this value changes,
			// not on every frame.
			atMax.Value = Mathf.Approximately(OutterScrollRect.anchorMax.y - MaxAnchorPosition, 0);
		}

		/// <summary>
		/// The outer scroll max/min event
		/// </summary>
		/// <param name="maxed">If set to <c>true</c> maxed.</param>
		private void OnMaxScroll(bool maxed)
		{
			MessageBroker.Default.Publish(new MaxScrollEvent { Maxed = maxed });
		}

		public class MaxScrollEvent
		{
			public bool Maxed;
		}
	}
}
