// Fungus replacement (compiled into the game assembly): the base of every flowchart command, and its CommandInfo attribute.
using System;
using UnityEngine;

namespace Fungus
{
	/// <summary>Names a command's category, title and help text (shown by Fungus' editor).</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class CommandInfoAttribute : Attribute
	{
		public readonly string Category, CommandName, HelpText;

		public CommandInfoAttribute(string category, string commandName, string helpText)
		{
			Category = category;
			CommandName = commandName;
			HelpText = helpText;
		}
	}

	/// <summary>
	/// One step of a Block, a component on the flowchart's GameObject. The block calls OnEnter and
	/// waits until the command calls Continue, then enters the next command.
	/// </summary>
	public class Command : MonoBehaviour
	{
		/// <summary>The block running this command, and the command's place in its CommandList.</summary>
		public Block ParentBlock { get; internal set; }
		public int CommandIndex { get; internal set; }

		/// <summary>True from OnEnter until Continue.</summary>
		public bool IsExecuting { get; internal set; }

		public virtual void OnEnter()
		{
		}

		/// <summary>Lets the block go on to the next command. A command that is not running ignores it.</summary>
		public void Continue()
		{
			IsExecuting = false;
		}

		public Flowchart GetFlowchart()
		{
			return GetComponent<Flowchart>();
		}

		public virtual string GetSummary()
		{
			return string.Empty;
		}

		public virtual Color GetButtonColor()
		{
			return Color.white;
		}
	}

	/// <summary>
	/// Sends a message (a method name, called as Unity calls its messages) to targetObject, then
	/// continues. Tutorials end this way, calling TutorialStartController.OnComplete.
	/// </summary>
	public class CallMethod : Command
	{
		public GameObject targetObject;
		public string methodName = string.Empty;

		public override void OnEnter()
		{
			if (targetObject != null && !string.IsNullOrEmpty(methodName)) targetObject.SendMessage(methodName);
			Continue();
		}
	}
}
