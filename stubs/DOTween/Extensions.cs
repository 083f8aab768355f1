// DOTween replacement: the chained settings, the controls and the shortcut tweens on engine objects (DG.Tweening).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		/// <summary>The end value becomes an offset from the start value.</summary>
		public static T SetRelative<T>(this T t) where T : Tween { t.isRelative = true; return t; }
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
		/// <summary>Loops -1 plays forever; Yoyo plays every second loop backwards.</summary>
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		/// <summary>Fires when the tween first plays, after its delay.</summary>
		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}

	/// <summary>The controls; called on a null tween (one not made yet) they do nothing, as the callers expect.</summary>
	public static class TweenExtensions
	{
		/// <summary>Stops the tween for good, without completing it.</summary>
		public static void Kill(this Tween t) { if (t == null) return; t.killed = true; t.playing = false; }

		public static T Play<T>(this T t) where T : Tween { if (t != null && !t.killed) t.playing = true; return t; }

		public static void PlayForward(this Tween t) { if (t != null && !t.killed) t.playing = true; }

		/// <summary>Sends a started tween back to its start values without callbacks and pauses it.</summary>
		public static void Rewind(this Tween t, bool includeDelay = true)
		{
			if (t == null || t.killed) return;
			t.playing = false;
			if (includeDelay) t.delayDone = 0f;
			if (t.started) t.Goto(0f, false);
			t.completed = false;
		}

		public static void Restart(this Tween t, bool includeDelay = true)
		{
			if (t == null || t.killed) return;
			t.Rewind(includeDelay);
			t.playing = true;
		}
	}

	public static class ShortcutExtensions
	{
		static Tweener To(Object target, Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration)
		{
			return new ValueTweener<float>(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
		}

		static Tweener To(Object target, Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return new ValueTweener<Vector3>(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return To(target, () => target.alpha, x => target.alpha = x, endValue, duration);
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			return new ValueTweener<Color>(target, () => target.color, x => target.color = x, endValue, duration, DOTween.LerpColor, (a, b) => a + b);
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration)
		{
			return To(target, () => target.position.x, x => { var p = target.position; p.x = x; target.position = p; }, endValue, duration);
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration)
		{
			return To(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue, duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return To(target, () => target.localScale, x => target.localScale = x, endValue, duration);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			return To(target, () => target.eulerAngles, x => target.eulerAngles = x, endValue, duration);
		}

		/// <summary>
		/// Swings the scale towards start + punch and back, vibrato extra times, each swing smaller;
		/// swings past the start are scaled by elasticity (0 to 1). It ends on the start scale.
		/// </summary>
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			var tween = new ValueTweener<Vector3>(target, () => target.localScale, x => target.localScale = x, punch, duration, (start, p, t) =>
			{
				var swing = Mathf.Sin(t * Mathf.PI * (2 * vibrato + 1)) * (1f - t);
				return start + p * (swing < 0 ? swing * Mathf.Clamp01(elasticity) : swing);
			}, (a, b) => b);
			tween.ease = Ease.Linear;
			return tween;
		}

		public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration)
		{
			return To(target, () => target.anchorMax, x => target.anchorMax = x, endValue, duration);
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
		{
			return To(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration);
		}
	}
}
