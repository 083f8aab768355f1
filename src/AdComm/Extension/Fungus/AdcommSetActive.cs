using UnityEngine;
using Fungus;
using FullInspector;
using UnityEngine.UI;

namespace AdComm.Extension.Fungus
{
	/// <summary>
	/// Activate an object
	/// </summary>
	[CommandInfo("AdComm",
				 "Set Active",
				 "Activate an object")]
	[AddComponentMenu("")]
	public class AdcommSetActive : global::Fungus.Command
	{
		public bool IsSetActive;
		public string Object;
		public int Child = -1;

		/// <summary>
		/// The target is looked up once with no retry, unlike Highlight.
		/// </summary>
		public override void OnEnter()
		{
			// find the element by key string
			UnityEngine.GameObject target = TutorialTarget.Get(this.Object, true);
			if(null != target && Child >= 0)
			{
				target = target.transform.GetChild(Child).gameObject;
			}
			// A missing target is logged by the lookup and skipped, so the tutorial goes on.
			// Forcing a canvas update applies the layout change before the next command runs.
			if(null != target) target.SetActive(IsSetActive);

			//HACK for fungus that doesn't  update  properly shouldn't need this after updating fungus
			Canvas.ForceUpdateCanvases();
			Continue();
		}

		/// <summary>
		/// Returns a summary that is shown in the command list
		/// </summary>
		public override string GetSummary()
		{
			return string.Format("{0} {1}",
							  	IsSetActive ? "Set Active" : "Set Inactive",
							  	Object
				);
		}
	}
}
