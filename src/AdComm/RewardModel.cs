/*
 * Describes one reward by type, id and amount, and builds its display text on demand from resource
 * lookups and localization. Description and Name are computed on first read and cached in private
 * fields. ValueString is rebuilt on every read, so a later SetBonus takes effect at once.
 */
using System;

namespace AdComm
{
    [Serializable]
    public class RewardModel
    {
        public enum RewardType
        {
            None = 0,
            Resources,
            Crate,
            Experiment,
            GeneratorBaseOutput,
            VirtualCurrency,
            Capsule = Crate // second name: the capsule views call the crate reward Capsule.
        }

        private string description;
        private string rewardName;
        private double bonus;
        
        public RewardType Reward;
        public string RewardId;
        public double Value;

        public string Description
        {
            get
            {
                // An empty description still counts as cached, so types with no text are resolved
                // only once.
                if (description != null)
                    return description;

                switch (Reward)
                {
                    case RewardType.Resources:
                        description = Resources.Get(RewardId).RewardDescription;
                        break;

                    case RewardType.Crate:
                        description = string.Format("Crate {0}", RewardId);
                        break;

                    case RewardType.Experiment:
                        description = LocalizationService.Instance.TranslateToken("experiment.{0}.description", RewardId);
                        break;

                    case RewardType.GeneratorBaseOutput:
                        // Passes Value into the localized format together with the plural name of
                        // the resource that RewardId names.
                        description = LocalizationService.Instance.TranslateTokenFormat("reward.description.generatorbaseoutput", Value, Resources.Get(RewardId).Plural);
                        break;

                    case RewardType.VirtualCurrency:
                        description = Resources.GetByCurrency(RewardId).RewardDescription;
                        break;

                    default:
                        description = string.Empty;
                        break;
                }

                return description;
            }
        }

        public string Name
        {
            get
            {
                // Unlike Description, an empty name is not treated as cached, so Crate and None
                // rewards rerun this switch on every read.
                if (!string.IsNullOrEmpty(rewardName))
                    return rewardName;

                switch (Reward)
                {

                    case RewardType.Resources:
                        rewardName = Resources.Get(RewardId).QuantityString(Value);
                        break;

                    case RewardType.Experiment:
                        rewardName = LocalizationService.Instance.TranslateToken("experiment.{0}.name", RewardId);
                        break;

                    case RewardType.GeneratorBaseOutput:
                        rewardName = Resources.Get(RewardId).Id;
                        break;

                    case RewardType.VirtualCurrency:
                        rewardName = Resources.GetByCurrency(RewardId).QuantityString(Value);
                        break;

                    default:
                        rewardName = string.Empty;
                        break;
                }

                return rewardName;
            }
        }

        public string ValueString
        {
            get
            {
                switch(Reward)
                {
                    case RewardType.Resources:
                        // Only resource rewards show an amount. A nonzero bonus is appended as
                        // value+bonus; otherwise just the value is shown.
                        return bonus != 0 ? string.Format( "{0}+{1}", Value.CurrencyString(), bonus.CurrencyString()) : Value.CurrencyString();
                }

                return string.Empty;
            }

        }

        public void SetBonus(double bonus)
        {
            // ValueString reads this field on each call, so no cached text needs clearing.
            this.bonus = bonus;
        }
    }
}
