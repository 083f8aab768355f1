// DOTween replacement: the tween engine (Tween, Tweener, Sequence, DOTween.To, eases), stepped every frame on the engine clock.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<T>();
	public delegate void DOSetter<T>(T pNewValue);

	/// <summary>
	/// Steps the playing tweens from its Update with Time.deltaTime. It lives on a hidden
	/// DontDestroyOnLoad object made on first use and made again after it was destroyed, so an
	/// engine reset drops the tweens of the previous run with it.
	/// </summary>
	sealed class TweenRunner : MonoBehaviour
	{
		static TweenRunner instance;
		internal readonly List<Tween> tweens = new List<Tween>();

		internal static TweenRunner Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("[DOTween]");
					go.hideFlags = HideFlags.HideAndDontSave;
					DontDestroyOnLoad(go);
					instance = go.AddComponent<TweenRunner>();
				}
				return instance;
			}
		}

		void Update()
		{
			foreach (var t in tweens.ToArray()) t.Step(Time.deltaTime);
			tweens.RemoveAll(t => t.killed);
		}
	}
}

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, OutQuad, OutBack }

	public enum LoopType { Restart, Yoyo }

	/// <summary>
	/// A tween plays from its creation (after its delay) unless paused or rewound. Its position runs
	/// from 0 to duration times loops; reaching the end fires OnComplete once and, with auto-kill,
	/// kills it. A killed tween is never stepped again and fires nothing.
	/// </summary>
	public abstract class Tween
	{
		internal float delay, duration, position, delayDone;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool autoKill = true, isRelative, killed, playing = true, started, startFired, completed;
		internal UnityEngine.Object target;
		internal Sequence parent;
		internal TweenCallback onStart, onComplete;

		internal Tween(UnityEngine.Object target)
		{
			this.target = target;
			TweenRunner.Instance.tweens.Add(this);
		}

		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

		/// <summary>One frame of a tween outside any sequence.</summary>
		internal void Step(float dt)
		{
			if (killed || !playing) return;
			// A tween whose target was destroyed stops silently, as the library's safe mode does.
			if (!ReferenceEquals(target, null) && target == null) { killed = true; return; }
			try
			{
				if (delayDone < delay)
				{
					delayDone += dt;
					if (delayDone < delay) return;
					dt = delayDone - delay;
					delayDone = delay;
				}
				Goto(position + dt, true);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				killed = true;
			}
		}

		/// <summary>Moves to a position (callbacks fire only when playing, not when rewinding).</summary>
		internal void Goto(float to, bool callbacks)
		{
			if (!started) { started = true; Startup(); }
			if (callbacks && !startFired)
			{
				startFired = true;
				if (onStart != null) onStart();
				if (killed) return;
			}
			var end = FullDuration;
			position = Mathf.Clamp(to, 0f, end);
			var local = position;
			var loop = 0;
			if (duration > 0 && loops != 1)
			{
				loop = (int)(position / duration);
				if (loops > 0 && loop >= loops) loop = loops - 1;
				local = position - loop * duration;
			}
			if (loopType == LoopType.Yoyo && loop % 2 == 1) local = duration - local;
			Apply(local, callbacks);
			if (killed) return;
			if (position < end) { completed = false; return; }
			playing = false;
			if (!callbacks || completed) return;
			completed = true;
			if (onComplete != null) onComplete();
			if (autoKill && parent == null) killed = true;
		}

		internal abstract void Startup();
		/// <summary>Sets the target to the value at a time within one loop.</summary>
		internal abstract void Apply(float time, bool callbacks);

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.OutQuad: return t * (2f - t);
				case Ease.OutBack: t -= 1f; return 1f + t * t * (2.70158f * t + 1.70158f);
				default: return t;
			}
		}
	}

	public abstract class Tweener : Tween
	{
		internal Tweener(UnityEngine.Object target) : base(target) { }
	}

	/// <summary>Tweens a value from what the getter reads at start-up to the end value (or by it, when relative).</summary>
	sealed class ValueTweener<T> : Tweener
	{
		readonly DOGetter<T> getter;
		readonly DOSetter<T> setter;
		readonly T endValue;
		readonly Func<T, T, float, T> lerp;
		readonly Func<T, T, T> add;
		T from, to;

		internal ValueTweener(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
			Func<T, T, float, T> lerp, Func<T, T, T> add) : base(target)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.lerp = lerp;
			this.add = add;
		}

		internal override void Startup()
		{
			from = getter();
			to = isRelative ? add(from, endValue) : endValue;
		}

		internal override void Apply(float time, bool callbacks)
		{
			setter(lerp(from, to, Evaluate(ease, duration > 0 ? time / duration : 1f)));
		}
	}

	/// <summary>
	/// Plays its tweens on one timeline: each starts at its insertion time. Going forward, the
	/// tweens reached are moved in insertion order; going back (rewinding), the started ones are
	/// moved in reverse order, so the earliest tween of a target restores its start value last.
	/// </summary>
	public sealed class Sequence : Tween
	{
		readonly List<Tween> tweens = new List<Tween>();
		readonly List<float> starts = new List<float>();
		float rendered;

		internal Sequence() : base(null) { ease = Ease.Linear; }

		public Sequence Append(Tween t) { return Insert(duration, t); }

		public Sequence Insert(float atPosition, Tween t)
		{
			t.parent = this;
			TweenRunner.Instance.tweens.Remove(t);
			tweens.Add(t);
			starts.Add(atPosition);
			duration = Math.Max(duration, atPosition + t.delay + t.FullDuration);
			return this;
		}

		internal override void Startup() { }

		internal override void Apply(float time, bool callbacks)
		{
			var forward = time >= rendered;
			rendered = time;
			for (var n = 0; n < tweens.Count && !killed; n++)
			{
				var i = forward ? n : tweens.Count - 1 - n;
				var t = tweens[i];
				var local = time - starts[i] - t.delay;
				if (!t.killed && (forward ? local >= 0 : t.started)) t.Goto(local, callbacks);
			}
		}
	}

	public static class DOTween
	{
		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new ValueTweener<float>(null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return new ValueTweener<Color>(null, getter, setter, endValue, duration, LerpColor, (a, b) => a + b);
		}

		public static Sequence Sequence() { return new Sequence(); }

		internal static Color LerpColor(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}
}
