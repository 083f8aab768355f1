// Engine stand-in: Selectable, the base of the interactive UI controls (UnityEngine.UI).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		[SerializeField] bool m_Interactable = true;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		[SerializeField] AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
		[SerializeField] Graphic m_TargetGraphic;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
		public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; } }

		/// <summary>The graphic the control tints; the object's own graphic when none was set.</summary>
		public Graphic targetGraphic
		{
			get
			{
				if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
				return m_TargetGraphic;
			}
			set { m_TargetGraphic = value; }
		}

		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public Animator animator { get { return GetComponent<Animator>(); } }

		public virtual bool IsInteractable() { return m_Interactable; }
	}

	/// <summary>The animator trigger names a control uses for its states.</summary>
	[Serializable]
	public class AnimationTriggers { }
}
