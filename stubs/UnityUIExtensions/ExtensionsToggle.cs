// Unity UI Extensions replacement: ExtensionsToggle and ExtensionsToggleGroup (UnityEngine.UI); a group keeps at most one toggle on and reports each change; a left click on an active, interactable toggle switches it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// A toggle that registers with its group while enabled. Setting isOn to a new value turns the
	/// group's other toggles off first, then raises onValueChanged and the group's event.
	/// </summary>
	public class ExtensionsToggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;
		[SerializeField] ExtensionsToggleGroup m_Group;

		public ExtensionsToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null) m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null && IsActive()) m_Group.RegisterToggle(this);
			}
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				// A group that does not allow switching off keeps its only toggle that is on.
				if (!value && m_Group != null && m_Group.isActiveAndEnabled && IsActive() && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
				m_IsOn = value;
				if (value && m_Group != null) m_Group.TurnOffOthers(this);
				onValueChanged.Invoke(value);
				if (m_Group != null) m_Group.NotifyChanged(this);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Group != null) m_Group.RegisterToggle(this);
		}

		protected override void OnDisable()
		{
			if (m_Group != null) m_Group.UnregisterToggle(this);
			base.OnDisable();
		}
	}

	/// <summary>The enabled toggles of a group; onToggleGroupChanged is raised with each toggle that changed.</summary>
	public class ExtensionsToggleGroup : UIBehaviour
	{
		[Serializable] public class ToggleGroupEvent : UnityEvent<ExtensionsToggle> { }

		public bool allowSwitchOff;
		public ToggleGroupEvent onToggleGroupChanged = new ToggleGroupEvent();
		readonly List<ExtensionsToggle> toggles = new List<ExtensionsToggle>();

		/// <summary>The registered toggle that is on, or null.</summary>
		public ExtensionsToggle SelectedToggle { get { return toggles.FirstOrDefault(t => t.isOn); } }

		public void RegisterToggle(ExtensionsToggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
		public void UnregisterToggle(ExtensionsToggle toggle) { toggles.Remove(toggle); }

		internal bool AnyOtherOn(ExtensionsToggle toggle) { return toggles.Any(t => t != toggle && t.isOn); }

		internal void TurnOffOthers(ExtensionsToggle toggle)
		{
			foreach (var t in toggles.ToArray()) if (t != toggle && t.isOn) t.isOn = false;
		}

		internal void NotifyChanged(ExtensionsToggle toggle) { onToggleGroupChanged.Invoke(toggle); }
	}
}
