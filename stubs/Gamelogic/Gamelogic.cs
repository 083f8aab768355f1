// Gamelogic Extensions replacement: StateMachine<T> and Algorithms.MinBy/MaxBy.
using System;
using System.Collections.Generic;

namespace Gamelogic.Extensions
{
	/// <summary>
	/// States keyed by a label, each with optional start, update and stop actions. Setting
	/// CurrentState stops the current state and starts the new one.
	/// </summary>
	public class StateMachine<TLabel>
	{
		class State
		{
			public Action onStart, onUpdate, onStop;
		}

		readonly Dictionary<TLabel, State> states = new Dictionary<TLabel, State>();
		State current;
		TLabel currentLabel;

		public void AddState(TLabel label, Action onStart = null, Action onUpdate = null, Action onStop = null)
		{
			states[label] = new State { onStart = onStart, onUpdate = onUpdate, onStop = onStop };
		}

		/// <summary>The state set last; setting a label that was never added throws.</summary>
		public TLabel CurrentState
		{
			get { return currentLabel; }
			set
			{
				var next = states[value];
				if (current != null && current.onStop != null) current.onStop();
				current = next;
				currentLabel = value;
				if (next.onStart != null) next.onStart();
			}
		}
	}
}

namespace Gamelogic.Extensions.Algorithms
{
	public static class Algorithms
	{
		/// <summary>The first element with the smallest key; throws on an empty sequence.</summary>
		public static T MinBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector)
		{
			return Best(source, selector, -1);
		}

		/// <summary>The first element with the largest key; throws on an empty sequence.</summary>
		public static T MaxBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector)
		{
			return Best(source, selector, 1);
		}

		static T Best<T, TKey>(IEnumerable<T> source, Func<T, TKey> selector, int sign)
		{
			var comparer = Comparer<TKey>.Default;
			using (var e = source.GetEnumerator())
			{
				if (!e.MoveNext()) throw new InvalidOperationException("Sequence contains no elements");
				var best = e.Current;
				var bestKey = selector(best);
				while (e.MoveNext())
				{
					var key = selector(e.Current);
					if (comparer.Compare(key, bestKey) * sign > 0) { best = e.Current; bestKey = key; }
				}
				return best;
			}
		}
	}
}
