// Engine stand-in: TextMesh Pro (namespace TMPro) as the game calls it; a text holds its string and settings, nothing renders.
// An input field holds the text the player typed, shows it in its text component, and raises onEndEdit when the host ends the edit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, Justified }

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

		public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
		public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TMP_InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		public TMP_Text textComponent;
		public SubmitEvent onEndEdit = new SubmitEvent();
		[SerializeField] string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set
			{
				m_Text = value ?? string.Empty;
				if (textComponent != null) textComponent.text = m_Text;
			}
		}
	}
}
