/*
 * Slides a panel in response to the root drag handler's max-scroll events. It moves to y -100 when
 * maxed and back to 0 otherwise, over a quarter second. Its canvas stays off while the panel rests
 * at 0.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace AdComm
{
    public class CollapsibleContextPresenter : MonoBehaviour
    {
        private RectTransform rectTransform;
        private Tweener panelTweener;
        private Canvas canvas;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvas = GetComponent<Canvas>();
            canvas.enabled = false;

            MessageBroker.Default.Receive<RootUIDragHandler.MaxScrollEvent>()
                .Select(evt => evt.Maxed)
                .Subscribe(OnToggleView)
                .AddTo(gameObject);
        }

        public void OnToggleView(bool show)
        {
            // Killing the old tween drops its completion callback, so a hide that a show
            // interrupts cannot turn the canvas off afterwards.
            if (panelTweener != null) panelTweener.Kill();
            panelTweener = rectTransform.DOAnchorPosY(show ? -100 : 0, 0.25f)
                .SetEase(Ease.OutQuad)
                .OnComplete(() => { OnComplete(show); });  
            canvas.enabled = true;
        }

        private void OnComplete(bool show)
        {
            if (!show) canvas.enabled = show;
        }
    }
}
