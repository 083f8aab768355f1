/*
 * Fungus command that waits until a tutorial target with the given key can be found, checking at
 * the end of every frame, then continues the flowchart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fungus;
using TMPro;

namespace AdComm.Extension.Fungus
{
	[CommandInfo("AdComm",
				 "WaitForTutorialTargetRegister",
				 "Wait for a specified Tutorial Target to be registered")]
	[AddComponentMenu("")]
	public class WaitForTutorialTargetRegister : global::Fungus.Command
	{
		public string Object;

		protected virtual System.Collections.IEnumerator WaitForRegister()
		{
			// If the target is already registered, the command continues in the same frame without
			// yielding.
			GameObject target = TutorialTarget.Get(this.Object, false);
			while(null == target)
			{
				yield return new WaitForEndOfFrame();
				target = TutorialTarget.Get(this.Object, false);
			}

			this.Continue();
		}

		public override void OnEnter()
		{
			if(!string.IsNullOrEmpty(Object))
			{
				StartCoroutine(WaitForRegister());
			}
			else
			{
				// An empty key starts no wait and calls no Continue, so the block stays on this
				// command.
				Debug.LogWarning("No TutorialTarget string in WaitForTutorialTargetRegister Command");
			}
		}

		public override string GetSummary()
		{
			return string.Format("Wait for registration of Tutorial Target ({0})", Object);
		}
	}
}
