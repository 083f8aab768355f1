/*
 * Defines one gameplay or tutorial condition as a type, an optional resource id, a condition id
 * and a numeric threshold, and turns them into readable text. FromJson builds an instance from a
 * flat string-to-string JSON object. ResourceModel resolves the Resource id lazily through
 * Resources.Get. The resource-based Description cases read ResourceModel, so Resource must name a
 * known resource before that text is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AdComm;
using PlayFab.Json;

namespace AdComm
{
    [Serializable]
    public class ConditionModel
    {
        public EConditionType ConditionType;

        public string Resource;

        /// <summary>
        /// Cache behind ResourceModel; a non-null value given to the setter skips the lookup
        /// entirely.
        /// </summary>
        Resources.ResourceModel resourceModel;
        public Resources.ResourceModel ResourceModel
        {
            get
            {
                // The ?? repeats the lookup on every read while it keeps returning null, and keeps
                // the first non-null result.
                resourceModel = resourceModel ?? Resources.Get(Resource);
                return resourceModel;
            }
            set { resourceModel = value; }
        }

        public string ConditionId;

        public double Threshold;

        public string Desc;

        public string Description
        {
            get
            {
                string description = string.Empty;

                switch (ConditionType)
                {
                case EConditionType.None:
                    description = "None";
                    break;

                case EConditionType.Never:
                    description = "Never";
                    break;

                case EConditionType.ResourceQuantity:
                    // With Threshold 250 this joins the resource's Action, the currency-formatted
                    // 250 and the lower-cased plural name.
                    description = string.Format("{0} {1} {2}", ResourceModel.Action, Threshold.CurrencyString(), ResourceModel.Plural.ToLower());
                    break;

                case EConditionType.ResourceQuantityLessThan:
                    // Unlike the other resource cases, this one shows the raw Id and the
                    // unformatted Threshold.
                    description = string.Format("{0} < {1}", ResourceModel.Id, Threshold);
                    break;

                case EConditionType.GeneratorComplete:
                    description = string.Format("{0} {1} more {2}", ResourceModel.Action, Threshold.CurrencyString(), ResourceModel.Plural.ToLower());
                    break;

                case EConditionType.GeneratorUpgradeLevel:
                    description = string.Format("{0} level > {1}", ResourceModel.Action, Threshold.CurrencyString());
                    break;

                case EConditionType.GeneratorUnlocked:
                    description = string.Format("{0} unlocked", ResourceModel.Plural);
                    break;

                case EConditionType.AnyClick:
                    description = "Click anywhere";
                    break;

                case EConditionType.Delay:
                    description = string.Format("Wait {0} seconds", Threshold.CurrencyString());
                    break;

                case EConditionType.TutorialTargetInteractionClick:
                    description = string.Format("Click button {0}", this.ConditionId);
                    break;

                case EConditionType.TutorialTargetToggleOn:
                    description = string.Format("Toggle on {0}", this.ConditionId);
                    break;

                case EConditionType.FlagValue:
                    description = string.Format("Check if flag {0} is set", this.ConditionId);
                    break;

                case EConditionType.Statistic:
                    // A non-empty Desc wins over the default text. If Desc contains {0}, the
                    // formatted threshold is put there, so "Earn {0} stars" with Threshold 10
                    // shows that sentence with the formatted 10. Otherwise Desc is shown
                    // unchanged.
                    if (string.IsNullOrEmpty(Desc))
                        description = string.Format("Statistic {0} >= {1}", this.ConditionId, Threshold.CurrencyString());
                    else
                        description = Desc.Contains("{0}") ?
                            string.Format(Desc, Threshold.CurrencyString()) :
                            Desc;
                    break;

                case EConditionType.Experiment:
                    description = string.Format("Research \"{0}\" {1} times", this.ConditionId, Threshold.CurrencyString());
                    break;

                case EConditionType.MedalUnlocked:
                    description = string.Format("Unlock the medal \"{0}\"", this.ConditionId);
                    break;

                // An unhandled type logs an error, and the getter still returns the empty string.
                default:
                    Debug.LogError("Invalid condition type.");
                    break;
                }

                return description;
            }
        }

        public enum EConditionType
        {
            None,
            ResourceQuantity,
            ResourceQuantityLessThan,
            GeneratorComplete,
            GeneratorUpgradeLevel,
            GeneratorUnlocked,
            TutorialTargetInteractionClick,
            AnyClick,
            Delay,
            TutorialTargetToggleOn,
            Statistic,
            FlagValue,
            Never,
            Experiment,
            MedalUnlocked,
        }

        /// <summary>
        /// Enum.Parse throws if ConditionType is missing from the JSON or is not a valid enum name,
        /// so bad data fails at load time.
        /// </summary>
        public static ConditionModel FromJson(string json)
        {
            var conditionJson = JsonWrapper.DeserializeObject<Dictionary<string, string>>(json);

            ConditionModel conditionModel = new ConditionModel
            {
                ConditionType = (EConditionType)Enum.Parse(typeof(EConditionType), conditionJson["ConditionType"]),
            };

            // ConditionId comes from the "Statistic" key, and stays null when that key is absent;
            // Resource and Desc are never set here.
            conditionJson.TryGetValue("Statistic", out conditionModel.ConditionId);
            // A missing Threshold counts as 0, and the invariant culture makes "1.5" parse the
            // same on any device locale.
            string thresholdToken; if (!conditionJson.TryGetValue("Threshold", out thresholdToken)) thresholdToken = "0";
            conditionModel.Threshold = Convert.ToDouble(thresholdToken, System.Globalization.CultureInfo.InvariantCulture);

            return conditionModel;
        }
    }
}
