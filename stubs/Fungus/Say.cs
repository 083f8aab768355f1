// Fungus replacement (compiled into the game assembly): Say, SayDialog and Writer, which show a line of dialog until a click.
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Fungus
{
	/// <summary>Shows storyText in a SayDialog and continues on the next click (or a call to Continue).</summary>
	public class Say : Command
	{
		[TextArea(5, 10)]
		public string storyText = string.Empty;

		/// <summary>The dialog to use; empty for the active one.</summary>
		[SerializeField]
		protected SayDialog setSayDialog;

		public override void OnEnter()
		{
			if (setSayDialog != null) SayDialog.ActiveSayDialog = setSayDialog;
			var sayDialog = SayDialog.GetSayDialog();
			if (sayDialog == null)
			{
				Continue();
				return;
			}
			sayDialog.gameObject.SetActive(true);
			sayDialog.Say(storyText);
			StopAllCoroutines();
			StartCoroutine(WaitForClick());
		}

		private IEnumerator WaitForClick()
		{
			// The click that led here is not counted: the wait starts on the next frame.
			do yield return null;
			while (IsExecuting && !Input.GetMouseButtonDown(0));
			Continue();
		}
	}

	/// <summary>The dialog box a Say writes into, through the Writer on its GameObject.</summary>
	public class SayDialog : MonoBehaviour
	{
		/// <summary>The dialog that Say commands use when they name none.</summary>
		public static SayDialog ActiveSayDialog;

		public static SayDialog GetSayDialog()
		{
			if (ActiveSayDialog == null) ActiveSayDialog = FindObjectOfType<SayDialog>();
			return ActiveSayDialog;
		}

		public void Say(string text)
		{
			var writer = GetComponentInChildren<Writer>(true);
			if (writer != null) writer.Write(text);
		}
	}

	/// <summary>Writes text into the text component of targetTextObject (its own GameObject when empty).</summary>
	public class Writer : MonoBehaviour
	{
		public GameObject targetTextObject;

		/// <summary>True when the text component says it renders rich text (a supportRichText property).</summary>
		public virtual bool SupportsRichText()
		{
			var text = TextComponent();
			var property = text == null ? null : text.GetType().GetProperty("supportRichText");
			return property != null && property.PropertyType == typeof(bool) && (bool)property.GetValue(text, null);
		}

		/// <summary>Sets the text; rich-text tags are removed where the text component can't show them.</summary>
		public virtual void Write(string content)
		{
			var text = TextComponent();
			if (text == null) return;
			if (!SupportsRichText()) content = Regex.Replace(content, "<[^>]*>", string.Empty);
			text.GetType().GetProperty("text").SetValue(text, content, null);
		}

		private Component TextComponent()
		{
			var target = targetTextObject != null ? targetTextObject : gameObject;
			foreach (var component in target.GetComponents<Component>())
			{
				var property = component.GetType().GetProperty("text");
				if (property != null && property.PropertyType == typeof(string) && property.CanWrite) return component;
			}
			return null;
		}
	}
}
