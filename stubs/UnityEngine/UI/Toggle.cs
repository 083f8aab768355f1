// Engine stand-in: Toggle and ToggleGroup (UnityEngine.UI); setting isOn to a new value invokes onValueChanged, and a toggle turned on turns off the others of its group.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;

		public ToggleGroup group { get { return m_Group; } set { m_Group = value; } }

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (value && m_Group != null) m_Group.TurnOffOthers(this);
				onValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		internal void TurnOffOthers(Toggle toggle)
		{
			foreach (var t in FindObjectsOfType<Toggle>()) if (t != toggle && t.group == this) t.isOn = false;
		}
	}
}
