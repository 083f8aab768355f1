/*
 * Fungus command that grants each configured reward and then continues the flowchart. On first
 * entry it injects its dependencies. Resource rewards are added straight to the game model's
 * resource amounts. Crate rewards are dispatched as a capsule-grant command keyed by the reward
 * id.
 */
using UnityEngine;
using Fungus;
using FullInspector;
using Adic;
using AdComm.Command;

[System.Serializable]
public class FungusRewardModelWrapper : fiValue<AdComm.RewardModel[]>{}

namespace AdComm.Extension.Fungus
{
	/// <summary>
	/// Grants a reward
	/// </summary>
	[CommandInfo("AdComm",
				 "Reward",
				 "Grants a reward")]
	[AddComponentMenu("")]
	public class AdcommReward : global::Fungus.Command
	{
		public FungusRewardModelWrapper Reward;
		[Inject]
		public GameModel Model;

		[Inject]
		private ICommandDispatcher dispatcher;

		private bool injected;

		public override void OnEnter()
		{
			if(!injected)
			{
				this.Inject();
				// The flag keeps injection to the first entry when the same command runs again.
				injected = true;
			}

			foreach(RewardModel r in Reward.Value)
			{
				// Reward types other than these two are skipped without any effect.
				switch(r.Reward)
				{
					case RewardModel.RewardType.Resources:
						// Adds r.Value to the amount of the resource looked up by id; for example,
						// a Value of 50 raises that amount by 50.
						Model.Resources[AdComm.Resources.Get(r.RewardId)].Value += r.Value;
						break;
					case RewardModel.RewardType.Crate:
						dispatcher.Dispatch<GrantCapsuleCommand>(r.RewardId);
						break;
				}
			}

			Continue();
		}

		/// <summary>
		/// Returns a summary that is shown in the command list
		/// </summary>
		public override string GetSummary()
		{
			string summary = string.Empty;
			int count = 0;

			foreach(RewardModel r in Reward.Value)
			{
				string name = r.RewardId;
				summary += string.Format("Reward {0}: {1} {2}  ", count, r.Value, name);
				count++;
			}

			return summary;
		}

		/// <summary>
		/// Command color in command inspector.
		/// </summary>
		public override UnityEngine.Color GetButtonColor()
		{
			return new UnityEngine.Color32(235, 191, 217, 255);
		}
	}
}
