/*
 * Performs a prestige reset while the game clock is stopped. Unless this is the first time, it
 * resets non-currency resources, generators and applied unlocks. It then moves the piggy bank into
 * the "SC" resource, may grant the tier's experiment, restarts the clock, reports the bonus and
 * finally records the new tier rank.
 */
using System;
using System.Linq;
using Adic;
using Adic.Container;
using AdComm.Service;
using Platforms.Logger;
using UniRx;
using UnityEngine;

namespace AdComm.Command
{
	public class PrestigeCommand : Adic.Command
	{
		[Inject]
		private IInjectionContainer container;

		public PrestigeCommand ()
		{

		}

		public override void Execute (params object[] args)
		{
			// Arguments are positional: skip flag, target tier, first-time flag and a completion
			// delegate, which is invoked with no null check.
			var skipThisReset = (bool)args [0];
			var newTierModel = (PrestigeTierModel)args [1];
			var isFirstTime = (bool)args [2];
            var onCompelete = (Action<double>)args[3];

            var model = container.Resolve<GameModel> ();
			var time = container.Resolve<TimerService> ();
			var data = container.Resolve<DataService>();
			var unlockService = container.Resolve<UnlockService>();
			dispatcher = container.Resolve<ICommandDispatcher>();
			
			time.StopClock ();

			if (!isFirstTime) {
				// reset values
				foreach (var res in data.Resources.Where(r => string.IsNullOrEmpty(r.CurrencyCode))) {
					model.Resources [res].Value = res.StartingQty;
				}

				// reset generators
				foreach (var gen in model.Generators) {
					gen.Reset ();
				}

				// reset unlocks
				foreach (var unlock in model.Unlocks.Where(u => u.State != AwardState.Locked))
					unlockService.UnapplyUnlock (unlock);
			}

			// calc new total
            var bonusPoints = model.PiggyBank.Value;
			// The bonus is read before the bank is zeroed. For example, bank 250 and SC 1000 end
			// as SC 1250 and bank 0, and the callback receives 250.
			model.Resources [Resources.GetByCurrency ("SC")].Value += model.PiggyBank.Value;
			model.PiggyBank.Value = 0;

			if (skipThisReset) {
				if (!string.IsNullOrEmpty(newTierModel.ExperimentId)) {
					dispatcher.Dispatch<GrantRewardCommand> (new RewardModel () { Reward=RewardModel.RewardType.Experiment, RewardId=newTierModel.ExperimentId, Value=1});
				}
			}

			time.StartClock ();

            // The rank is written after this callback, so the callback still sees the previous
            // PrestigeTier; an ordinary reset leaves the rank unchanged here.
            onCompelete(bonusPoints);

            // before return, set the prestige rank for skipped resets
            if (skipThisReset || isFirstTime)
            {
                model.PrestigeTier.Value = newTierModel.Rank;
            }
		}

	}
}
