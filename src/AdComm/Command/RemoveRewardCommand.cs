/*
 * Reverses a granted reward against the GameModel. A generator base-output reward is subtracted
 * from its generator. An experiment reward either ends a one-time experiment or has its bonus
 * removed through ExperimentRunnerService. Other reward types change nothing, but onComplete still
 * runs.
 */
using Adic;
using System;
using Adic.Container;
using AdComm.Service;
using AdComm.Command;

namespace AdComm.Command
{
	public class RemoveRewardCommand : Adic.Command
	{
		[Inject]
		public IInjectionContainer Container;

		private GameModel model;
		private ExperimentRunnerService experimentRunner;

		private Action empty;
		
		public RemoveRewardCommand() : base()
		{
			// Shared no-op used when callers omit callbacks, so onComplete can be invoked without
			// a null check.
			empty = () => {
			};
		}

		public override void Execute (params object[] parameters)
		{
			model = model ?? Container.Resolve<GameModel> ();
			experimentRunner = experimentRunner ?? Container.Resolve<ExperimentRunnerService> ();

			var reward = (RewardModel)parameters [0];
			var onComplete = parameters.Length > 1 ? (Action)parameters [1] : empty;
			var onError = parameters.Length > 2 ? (Action)parameters [2] : empty;

			ProcessReward (reward, onComplete, onError);
		}

		private void ProcessReward (RewardModel reward, Action onComplete, Action onError)
		{
			switch (reward.Reward) {
			case RewardModel.RewardType.GeneratorBaseOutput:
				var resource = Resources.Get (reward.RewardId);
				model.GeneratorMap [resource].AddGenerationQty (-reward.Value);
				break;
			case RewardModel.RewardType.Experiment:
				var id = reward.RewardId;
				// An experiment with this id must exist in the model; otherwise Find returns null
				// and reading Lifespan throws. Convert.ToInt32 below rounds half to even, so 2.5
				// gives 2 and 3.7 gives 4.
				var exp = model.Experiments.Find (x => x.Id == id);
				if(exp.Lifespan == ExperimentModel.ELifespan.OneTime)
					model.Experiments.Find(x => x.Id == id).TimeRemaining.Value = 0f;
				else
					experimentRunner.RemoveExperimentBonus(model.Experiments.Find(x => x.Id == id), Convert.ToInt32(reward.Value));
				break;
			}
			onComplete();
		}
	}
}
