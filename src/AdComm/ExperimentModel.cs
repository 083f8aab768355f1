/*
 * Describes one experiment through definition fields such as type, cost, currency, lifespan and
 * rewards, plus reactive runtime state for unlocked, active, affordability and countdown.
 * ShallowClone copies only the definition, so a clone starts with its own default runtime state.
 */
using System;
using UniRx;

namespace AdComm
{
    public class ExperimentModel
    {
        public enum EType { None, Industry, State, Tool, Trial, Ad }

        public enum ELifespan { Timed, OneTime, Permanent }

        public enum ERewardType { None, PayoutMultiplier, SpeedMultiplier, Autoclick, ResourceSurge, ResourceQuantity, RunAll, Tool, OverridePrestige, GeneratorBaseOutput }

        public string Id;

        public EType Type;

        public string Name;

        public string UnlockGenerator;

        public string IconKey;

        public string Currency;

        public ELifespan Lifespan;

        public uint Lifetime; // Seconds

        public bool MultiPurchase;

        public string RewardPool;
        public double Cost;

        public string Description;

        public ExperimentRewardModel[] Rewards;

        /// <summary>
        /// A plain counter, not reactive and not copied by ShallowClone.
        /// </summary>
        public int ActiveCount;

        public readonly ReactiveProperty<bool> Unlocked = new ReactiveProperty<bool>();

        public readonly ReactiveProperty<bool> Active = new ReactiveProperty<bool>();

        public readonly ReactiveProperty<bool> CanAfford = new ReactiveProperty<bool>(false);

        public readonly ReactiveProperty<float> TimeRemaining = new ReactiveProperty<float>();

        /**
         * Create a shallow copy of this model.
         */
        public ExperimentModel ShallowClone()
        {
            // The clone shares the same Rewards array. Its reactive properties and ActiveCount
            // start fresh instead of mirroring this instance.
            ExperimentModel c = new ExperimentModel();
            c.Id = Id;
            c.Type = Type;
            c.Name = Name;
            c.UnlockGenerator = UnlockGenerator;
            c.IconKey = IconKey;
            c.Currency = Currency;
            c.Lifespan = Lifespan;
            c.Lifetime = Lifetime;
            c.MultiPurchase = MultiPurchase;
            c.RewardPool = RewardPool;
            c.Cost = Cost;
            c.Description = Description;
            c.Rewards = Rewards;
            return c;
        }

        public override string ToString()
        {
            // Only Id and Name are shown, for example ExperimentModel Id=[a] Name=[b].
            return string.Format("ExperimentModel Id=[{0}] Name=[{1}]", Id, Name);
        }
    }
}
