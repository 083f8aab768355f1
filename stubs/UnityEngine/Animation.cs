// Engine stand-in: Animator and RuntimeAnimatorController; plays nothing, records its parameters, and sends the animation events a prefab declares for a trigger one frame later.
using System;
using System.Collections;
using System.Collections.Generic;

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
			if (triggers.Add(name) && TriggerEvents.Exists(e => e.Trigger == name)) EventRunner.Instance.StartCoroutine(SendLater(name));
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State); }

		IEnumerator SendLater(string trigger)
		{
			yield return null;
			if (this == null || !triggers.Remove(trigger) || !isActiveAndEnabled) yield break;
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
