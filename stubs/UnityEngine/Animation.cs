// Engine stand-in: Animator and RuntimeAnimatorController; plays nothing, records its parameters, and one frame after a trigger sets the end values of the properties and sends the animation events a prefab declares for it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		readonly string state;
		internal AnimatorStateInfo(string state) { this.state = state; }
		public bool IsName(string name) { return state == name; }
	}

	public class Animator : Behaviour
	{
		/// <summary>An animation event declared in a prefab: the clip that Trigger starts ends by sending Message (with Argument, when set) to this GameObject.</summary>
		[Serializable]
		public class TriggerEvent
		{
			public string Trigger;
			public string Message;
			public string Argument;
		}

		/// <summary>The events the clips end in, by trigger; the Animator sends one a frame after its trigger is set, if the trigger was not reset and the Animator is active.</summary>
		public List<TriggerEvent> TriggerEvents = new List<TriggerEvent>();

		/// <summary>A property a clip animates, declared in a prefab as a curve binding names it: the clip that Trigger starts ends with the Property field of the Type component on the object at Path (from this one) at Value (a bool is true when not 0).</summary>
		[Serializable]
		public class TriggerCurve
		{
			public string Trigger;
			public string Path;
			public string Type;
			public string Property;
			public float Value;

			internal void Apply(Transform root)
			{
				var target = root.Find(Path).GetComponents<Component>().First(c => c.GetType().Name == Type);
				for (var t = target.GetType(); t != null; t = t.BaseType)
				{
					var f = t.GetField(Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
					if (f != null) { f.SetValue(target, f.FieldType == typeof(bool) ? Value != 0 : Convert.ChangeType(Value, f.FieldType)); return; }
				}
			}
		}

		/// <summary>The properties the clips animate, set with the clip's end values when its events are sent.</summary>
		public List<TriggerCurve> TriggerCurves = new List<TriggerCurve>();

		/// <summary>The state the Animator stays in, as it plays nothing; a Selectable's controller enters Normal.</summary>
		[SerializeField] string m_State = "Normal";
		[SerializeField] RuntimeAnimatorController m_Controller;
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly HashSet<string> triggers = new HashSet<string>();

		public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }

		public void SetBool(string name, bool value) { bools[name] = value; }
		public void ResetTrigger(string name) { triggers.Remove(name); }

		public void SetTrigger(string name)
		{
			if (triggers.Add(name) && (TriggerEvents.Exists(e => e.Trigger == name) || TriggerCurves.Exists(c => c.Trigger == name)))
				EventRunner.Instance.StartCoroutine(SendLater(name));
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State); }

		IEnumerator SendLater(string trigger)
		{
			yield return null;
			if (this == null || !triggers.Remove(trigger) || !isActiveAndEnabled) yield break;
			foreach (var c in TriggerCurves.FindAll(c => c.Trigger == trigger)) c.Apply(transform);
			foreach (var e in TriggerEvents.FindAll(e => e.Trigger == trigger))
				if (e.Argument == null) gameObject.SendMessage(e.Message);
				else gameObject.SendMessage(e.Message, e.Argument);
		}

		/// <summary>The engine's own object that runs the Animators' pending events.</summary>
		sealed class EventRunner : MonoBehaviour
		{
			static EventRunner instance;
			internal static EventRunner Instance
			{
				get
				{
					if (instance == null)
					{
						var go = new GameObject("Animator Events");
						instance = go.AddComponent<EventRunner>();
						DontDestroyOnLoad(go);
					}
					return instance;
				}
			}
		}
	}
}
