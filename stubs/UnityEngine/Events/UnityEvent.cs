// Engine stand-in: UnityEvent and the UnityAction delegates (UnityEngine.Events); listeners added in code, called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call set in the editor (in a prefab or scene file): a method of the target's object, by name.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;
	}

	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] List<UnityAction> listeners;
		List<UnityAction> Listeners { get { return listeners ?? (listeners = new List<UnityAction>()); } }
		/// <summary>The calls set in the editor, run before the listeners added in code.</summary>
		public List<PersistentCall> persistentCalls = new List<PersistentCall>();

		public void AddListener(UnityAction call) { Listeners.Add(call); }
		public void RemoveListener(UnityAction call) { Listeners.Remove(call); }
		public void Invoke()
		{
			foreach (var c in persistentCalls.ToArray())
			{
				var go = c.target as GameObject;
				if (go != null) go.SendMessage(c.method);
				else if (c.target != null) EngineLoop.Call(c.target, c.method, null);
			}
			foreach (var l in Listeners.ToArray()) l();
		}
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		[NonSerialized] List<UnityAction<T0>> listeners;
		List<UnityAction<T0>> Listeners { get { return listeners ?? (listeners = new List<UnityAction<T0>>()); } }

		/// <summary>The calls set in the editor, each given the event's argument (a dynamic call), such as GameObject.SetActive.</summary>
		public List<PersistentCall> persistentCalls = new List<PersistentCall>();

		public void AddListener(UnityAction<T0> call) { Listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Listeners.Remove(call); }
		public void Invoke(T0 arg0)
		{
			foreach (var c in persistentCalls.ToArray()) if (c.target != null) EngineLoop.Call(c.target, c.method, arg0);
			foreach (var l in Listeners.ToArray()) l(arg0);
		}
	}
}
