// Engine stand-in: InputField (UnityEngine.UI); holds its text, and the host or a test invokes onEndEdit.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = string.Empty;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

		public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit ?? (m_OnEndEdit = new SubmitEvent()); }
			set { m_OnEndEdit = value; }
		}
	}
}
