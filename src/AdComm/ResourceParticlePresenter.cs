/*
 * Shows floating "+N" or "-N" text over a UI target whenever one resource's quantity changes.
 * Setup moves this object under the target, creates the text pool once and subscribes to resource
 * update events for that resource only. Each event is formatted and passed to CreateTextParticle,
 * which takes a pooled text, tweens it upward and sideways while fading it, and hands it back to
 * the pool. The subscription lives in a shared disposable set that is cleared on each Setup and
 * disposed on destroy.
 */
using DG.Tweening;
using System;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;

namespace AdComm {
public class ResourceParticlePresenter : MonoBehaviour {

    // inspector
    public GameObject YieldParticle;

    // fields
    private RectTransform rectTransform;
    private PrefabObjectPool<TextMeshProUGUI> yieldParticlePool;
    private Color clear = new Color(1, 1, 1, 0);
    private CompositeDisposable disposables = new CompositeDisposable();

    public void Setup(Resources.ResourceModel resource, RectTransform target) {
        // Clearing drops the previous resource's subscription, so calling Setup again switches
        // resources instead of stacking a second listener.
        disposables.Clear();

        // controls particle object
        rectTransform = GetComponent<RectTransform>();
        transform.SetParent(target);
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;

        // The pool is built only on the first Setup and reused after that;
        // OnYieldParticleInstantiated is passed in so new texts copy this rect's layout.
        if (yieldParticlePool == null) {
            yieldParticlePool = new PrefabObjectPool<TextMeshProUGUI>(YieldParticle, null, null, OnYieldParticleInstantiated);
        }

        MessageBroker.Default.Receive<Resources.ResourceUpdateEvent>()
            .Where(evt => evt.Resource == resource)
            .Subscribe(evt => {
                // A zero quantity counts as not positive, so it shows with no "+" and in red.
                var postive = evt.Qty > 0;
                var particleText = string.Format("{0}{1}", postive ? "+" : string.Empty, evt.Qty.CurrencyString());
                var color = postive ? AdCommColors.GreenText : AdCommColors.RedText;

                CreateTextParticle(particleText, 30, 20, color);
            })
            .AddTo(disposables);
    }

    /// <summary>
    /// The particle rises endPosY units with an overshoot ease and drifts a random distance of up
    /// to this rect's width left or right. The fade always lasts 1 second, whatever duration is.
    /// </summary>
    private void CreateTextParticle(string text, int fontSize, float endPosY, Color color, float duration = 0.5f) {
        // spawn particle center of target rect
        var particle = yieldParticlePool.Get();
        particle.text = text;
        particle.fontSize = fontSize;
        var particleRect = particle.GetComponent<RectTransform>();
        // Starting at this rect's anchoredPosition only lines up because each particle copied
        // these anchors and this pivot when it was created.
        particleRect.anchoredPosition = rectTransform.anchoredPosition;

        // start tweens
        particleRect.DOMoveY(endPosY, duration).SetRelative().SetEase(Ease.OutBack);
        // Only the horizontal tween's completion returns the particle to the pool.
        particleRect.DOMoveX(UnityEngine.Random.Range(-rectTransform.sizeDelta.x, rectTransform.sizeDelta.x), duration).SetRelative().SetEase(Ease.OutQuad).OnComplete(() => yieldParticlePool.Release(particle));

        DOTween.To(() => color, x => particle.color = x, clear, 1).SetEase(Ease.Linear);
    }

    /// <summary>
    /// One-time layout for a new pooled text: it is parented here, drawn on top, and takes this
    /// rect's width while keeping its own height.
    /// </summary>
    private void OnYieldParticleInstantiated(TextMeshProUGUI particle) {
        particle.transform.SetParent(transform);
        particle.transform.SetAsLastSibling();
        particle.transform.localScale = Vector3.one;

        var particleRect = particle.GetComponent<RectTransform>();
        particleRect.anchorMin = rectTransform.anchorMin;
        particleRect.anchorMax = rectTransform.anchorMax;
        particleRect.pivot = rectTransform.pivot;
        particleRect.anchoredPosition = rectTransform.anchoredPosition;
        particleRect.sizeDelta = new Vector2(rectTransform.sizeDelta.x, particleRect.sizeDelta.y);
    }

    private void OnDestroy() {
        disposables.Dispose();
    }
}
}
