using UnityEngine;
using Fungus;
using FullInspector;
using UnityEngine.UI;

namespace AdComm.Extension.Fungus
{
	/// <summary>
	/// Set a button component to be interactable
	/// </summary>
	[CommandInfo("AdComm",
				 "Set Button Interactable",
				 "Set a button component to be interactable")]
	[AddComponentMenu("")]
	public class AdcommSetButtonInteractable : global::Fungus.Command
	{
		public bool IsSetInteractable;
		public string Object;
		public int Child = -1;

		public override void OnEnter()
		{
			// find the element by key string
			UnityEngine.GameObject target = TutorialTarget.Get(this.Object, true);
			if(null != target && Child >= 0)
			{
				target = target.transform.GetChild(Child).gameObject;
			}

			// A missing target or Button only logs an error. The step still continues, so the
			// tutorial does not stall.
			Button button = null != target ? target.GetComponent<Button>() : null;
			if(null != button)
			{
				button.interactable = this.IsSetInteractable;
			}
			else
			{
				UnityEngine.Debug.LogErrorFormat("Unable to find button [{0}] for AdCommSetButtonInteractable", this.Object);
			}

			//HACK for fungus that doesn't  update  properly shouldn't need this after updating fungus
			Canvas.ForceUpdateCanvases();
			Continue();
		}

		/// <summary>
		/// Returns a summary that is shown in the command list
		/// </summary>
		public override string GetSummary()
		{
			return string.Format("Setting button ({0}) to {1}",
							  	this.Object,
							  	IsSetInteractable ? "Interactable" : "Not Interactable"
				);
		}
	}
}
