/*
 * Fungus command that pauses the flowchart until the assigned animation event script emits the
 * configured key, then continues.
 */
using System.Linq;
using UnityEngine;
using Fungus;
using UniRx;

namespace AdComm.Extension.Fungus
{
	[CommandInfo("AdComm",
				 "WaitForAnimEvent",
				 "Wait for Animation event")]
	[AddComponentMenu("")]
	public class WaitForAnimationEvent : global::Fungus.Command
	{
		public AnimationEvent AnimationEventScript;
		public string         AnimationKey = string.Empty;

		public override void OnEnter()
		{
			if(null != AnimationEventScript)
			{
				// Take(1) ends the subscription after the first matching key, so Continue runs
				// once.
				AnimationEventScript.Event.Where(x => x == AnimationKey).Take(1).Subscribe(_ =>
				{
                		Continue();
				});
			}
			else
			{
				// Without a script, Continue is never called, so the block stays on this command.
				Debug.LogWarning("No AnimationEvent script in WaitForAnimationCEvent Command");
			}
		}
	}
}
