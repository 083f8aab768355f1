/*
 * Scrolls the price tag's cost row sideways each frame while its content is wider than the
 * viewport. At the end it pauses, jumps back to the start and pauses again. The refreshingScroll
 * flag is shared by Update, the Refresh coroutine and the pointer handlers, and it halts scrolling
 * during those pauses and while the row is pressed.
 */
using System;
using System.Collections;
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AdComm
{
	public class PriceTagScrollView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public ScrollRect scrollRect;
		public float scrollSpeed;
		public float scrollRefreshdelay;

		[Inject] protected PriceTagPresenter presenter;

		private RectTransform scrollRectTransform;
		/// <summary>
		/// Starts true so nothing scrolls until a Refresh has waited out both delays.
		/// </summary>
		private bool refreshingScroll = true;

		private void Start()
		{
			this.Inject();
			scrollRectTransform = scrollRect.GetComponent<RectTransform>();
			presenter.OnNewCost.Subscribe(OnNewCost).AddTo(gameObject);
		}

		private void OnEnable()
		{
			StopAllCoroutines();
			scrollRect.horizontalNormalizedPosition = 0f;
			StartCoroutine(Refresh());
		}

		private void OnNewCost(System.Collections.Generic.List<CostItemModel> costs)
		{
			scrollRect.horizontalNormalizedPosition = 0f;
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(Refresh());
			}
			else
			{
				// A coroutine cannot start on an inactive object, so the restart is put off by one
				// Update frame.
				Observable.IntervalFrame(1, FrameCountType.Update).Take(1).Subscribe(_ =>
				{
					StartCoroutine(Refresh());
				});
			}
		}

		private void Update ()
		{
			if (scrollRect.horizontalNormalizedPosition < 1)
			{

				if (scrollRect.content.rect.width > scrollRectTransform.rect.width && !refreshingScroll)
				{
					// The step is added per frame, not per second, so a speed of 0.01 reaches the
					// end in 100 frames whatever the frame time.
					scrollRect.horizontalNormalizedPosition += scrollSpeed;
				}
			}

			if (scrollRect.horizontalNormalizedPosition >= 1 && !refreshingScroll)
			{
				StartCoroutine(Refresh());
			}
		}

		private IEnumerator Refresh()
		{
			refreshingScroll = true;
			yield return new WaitForSeconds(scrollRefreshdelay);
			scrollRect.horizontalNormalizedPosition = 0f;
			yield return new WaitForSeconds(scrollRefreshdelay);
			refreshingScroll = false;
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			refreshingScroll = true;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			refreshingScroll = false;
		}
	}
}
