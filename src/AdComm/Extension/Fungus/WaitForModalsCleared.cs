/*
 * Fungus command that holds the flowchart until the parent FTUEController reports that the
 * tutorial can resume, polling once per frame in a coroutine.
 */
using System.Collections.Generic;
using UnityEngine;
using Fungus;


namespace AdComm.Extension.Fungus
{
	[CommandInfo("AdComm",
			"WaitForModalsCleared",
			"Wait until there are no modals on screen to block the tutorial")]
	[AddComponentMenu("")]
	public class WaitForModalsCleared : global::Fungus.Command
	{
		protected virtual System.Collections.IEnumerator WaitForModalsClear()
		{
			FTUEController controller = this.GetComponentInParent<FTUEController>();
			// With no controller among the parents, the command continues at once.
			if(null != controller)
			{
				// This is checked before the first yield, so an already clear screen continues in
				// the same frame. Otherwise it rechecks at the end of each frame.
				bool can_resume = controller.CanResumeTutorial();
				while(!can_resume)
				{
					yield return new WaitForEndOfFrame();
					can_resume = controller.CanResumeTutorial();
				}
			}

			this.Continue();
		}

		public override void OnEnter()
		{
			StartCoroutine(WaitForModalsClear());
		}

		public override string GetSummary()
		{
			return string.Format("Wait for modals to be cleared off the screen.");
		}
	}
}
