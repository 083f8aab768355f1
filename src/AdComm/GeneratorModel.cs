/*
 * Holds one generator's settings and its live reactive state, and derives payout, cycle timing and
 * upgrade cost from them. FromData fills the settings from a GeneratorData, and the caller assigns
 * QtyOwned. The derived streams are built lazily on first read, cached, and recompute whenever
 * their source properties push a value. Payout and speed bonuses go through the Add/Remove
 * methods, which update private reactive totals that those streams observe. The static-style cost
 * formulas price geometric purchase runs without touching any state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace AdComm
{
    public class GeneratorModel
    {
        public string Id;
        public string Name;
        public double CostGrowth = 1;
        public float BaseCompletionTime = 1f;
        public Resources.ResourceModel ResourceType;
        public GeneratorData.Type GeneratorType;
        public GeneratorData.CostData UpgradeCost = new GeneratorData.CostData();
        public double UpgradeMultiplier = 1;
        public GeneratorData.CostData[] Cost;
        public GeneratorData.GenerateData Generate;
        public ConditionModel VisibleCondition;
        public ConditionModel UnlockCondition;
        public double UpgradeRateIncrease;
        public GeneratorData.CritData CritData;

        public ReactiveProperty<bool> IsPriceChecking = new ReactiveProperty<bool>(false);
        public ReactiveProperty<GeneratorState> CurrentState = new ReactiveProperty<GeneratorState>(GeneratorState.Stopped);
        public ReactiveProperty<double> QtyToPurchase = new ReactiveProperty<double>();
        public ReadOnlyReactiveProperty<double> QtyOwned;
        public ReactiveProperty<int> UpgradeLevel = new ReactiveProperty<int>();
        public ReactiveProperty<float> TimeRemaining = new ReactiveProperty<float>();
        public ReactiveProperty<UnlockState> Unlocked = new ReactiveProperty<UnlockState>(UnlockState.Hidden);

        /// <summary>
        /// Per-pool sums of payout multipliers. The pools are multiplied together into
        /// m_PayoutMultiplier, which starts at 1 so that with no pools the payout is unscaled.
        /// </summary>
        private Dictionary<string, double> m_PayoutMultipliers = new Dictionary<string, double>();
        private ReactiveProperty<double> m_PayoutMultiplier = new ReactiveProperty<double>(1);
        /// <summary>
        /// Starts at 0, but RealCompletionTime clamps anything below 1 up to 1, so speed bonuses
        /// shorten the cycle only once the total exceeds 1.
        /// </summary>
        private ReactiveProperty<float> m_SpeedMultiplier = new ReactiveProperty<float>(0.0f);

        private ReadOnlyReactiveProperty<float> m_PercentageCompleted;
        private ReadOnlyReactiveProperty<double> m_YieldAmount;
        private ReadOnlyReactiveProperty<double> m_TotalUpgradeCost;
        private ReadOnlyReactiveProperty<float> m_RealCompletionTime;

        public ReadOnlyReactiveProperty<double> PayoutMultiplier
        {
            get { return m_PayoutMultiplier.ToReadOnlyReactiveProperty(); }
        }

        public ReadOnlyReactiveProperty<float> SpeedMultiplier
        {
            get { return m_SpeedMultiplier.ToReadOnlyReactiveProperty(); }
        }

        public ReadOnlyReactiveProperty<float> PercentageCompleted
        {
            get
            {
                if (m_PercentageCompleted != null)
                    return m_PercentageCompleted;

                // Gives the fraction of the cycle done: completion time 4 with 1 remaining gives 1
                // - 1/4 = 0.75, and zero or negative remaining time reports 1.
                m_PercentageCompleted = RealCompletionTime.CombineLatest(TimeRemaining, (completionTime, timeRemaining) => timeRemaining > 0 ? 1 - (timeRemaining / completionTime) : 1).ToReadOnlyReactiveProperty();
                return m_PercentageCompleted;
            }
        }
        public ReadOnlyReactiveProperty<double> YieldAmount
        {
            get
            {
                if (m_YieldAmount != null)
                    return m_YieldAmount;

                // QtyOwned must be assigned before the first read, because CombineLatest
                // subscribes to it here. For example, 10 owned, Generate.Qty 1.5,
                // UpgradeMultiplier 2 at level 1 and payout multiplier 3 give floor(10 × 1.5 × 2 ×
                // 3) = 90.
                m_YieldAmount = UpgradeLevel.CombineLatest(QtyOwned, PayoutMultiplier, (upgradeLevel, qtyOwned, bonusMultiplier) => Math.Floor(qtyOwned * Generate.Qty * Math.Pow(UpgradeMultiplier, upgradeLevel) * bonusMultiplier)).ToReadOnlyReactiveProperty();
                return m_YieldAmount;
            }
        }
        public ReadOnlyReactiveProperty<double> TotalUpgradeCost
        {
            get
            {
                if (m_TotalUpgradeCost != null)
                    return m_TotalUpgradeCost;

                // Grows geometrically with level: UpgradeCost.Qty 100 and UpgradeRateIncrease 3 at
                // level 2 give 100 × 3² = 900.
                m_TotalUpgradeCost = UpgradeLevel.Select(upgradeLevel => UpgradeCost.Qty * Math.Pow(UpgradeRateIncrease, upgradeLevel)).ToReadOnlyReactiveProperty();
                return m_TotalUpgradeCost;
            }
        }
        public ReadOnlyReactiveProperty<float> RealCompletionTime
        {
            get
            {
                if (m_RealCompletionTime != null)
                    return m_RealCompletionTime;

                // Divides the base time by the speed multiplier clamped to at least 1: base 4 with
                // speed 2 gives 2, while speed 0 or 0.5 leaves 4.
                m_RealCompletionTime = SpeedMultiplier.Select(speedMultiplier => BaseCompletionTime / Math.Max(speedMultiplier, 1f)).ToReadOnlyReactiveProperty();
                return m_RealCompletionTime;
            }
        }

        public GeneratorData.CostData[] RealCost
        {
            get { return Cost; }
        }

        /// <summary>
        /// Returns the largest count affordable when each unit costs expenseRate times the previous
        /// one, solved from the geometric series sum. For example, initialCost 4, rate 2, 0 owned
        /// and 12 available give log(1 + 12/4) / log 2 = 2, which matches 4 + 8 = 12.
        /// </summary>
        public double CalculateAffordableAmount(double initialCost, double expenseRate, double numOwned, double resourcesAvailable)
        {
            return Math.Floor(Math.Log(1 - (resourcesAvailable * (1 - expenseRate) / (initialCost * Math.Pow(expenseRate, numOwned)))) / Math.Log(expenseRate));
        }

        /// <summary>
        /// Price of the x-th unit counted from 1, so x = 1 yields initialCost, rounded up.
        /// </summary>
        public double CalculateCostPoint(double initialCost, double costGrowth, double x)
        {
            return Math.Ceiling(initialCost * Math.Pow(costGrowth, x - 1));
        }

        public double CalculateCostSum(double initialCost, double costGrowth, double numOwned, double numberToBuy)
        {
            // Closed-form sum of numberToBuy prices following numOwned units: initialCost 4,
            // growth 2, 0 owned and buying 2 gives 4 × (1 − 4)/(1 − 2) = 12.
            return Math.Ceiling(initialCost * Math.Pow(costGrowth, numOwned) * (1 - Math.Pow(costGrowth, numberToBuy))/(1 - costGrowth));
        }

        public void AddGenerationQty(double qty)
        {
            Generate.Qty += qty;
            // Generate.Qty is not reactive, so re-sending the unchanged level makes YieldAmount
            // recompute with the new quantity.
            UpgradeLevel.SetValueAndForceNotify(UpgradeLevel.Value);
        }

        public void RemoveGenerationQty(double qty)
        {
            Generate.Qty -= qty;
            UpgradeLevel.SetValueAndForceNotify(UpgradeLevel.Value);
        }

        public void AddPayoutMultiplier(string pool, double qty)
        {
            if (qty <= 0)
                return;

            // Fractional amounts go under a separate "|fraction" key, so whole and fractional
            // bonuses from one pool are summed apart and then multiplied. For example, adding 2
            // and 3 to pool a and then 1.5 stores a = 5 and a|fraction = 1.5, for a total of 7.5.
            if (Math.Floor(qty) != qty)
                pool += "|fraction";

            if (m_PayoutMultipliers.ContainsKey(pool))
            {
                m_PayoutMultipliers[pool] += qty;
            }
            else
            {
                m_PayoutMultipliers[pool] = qty;
            }

            m_PayoutMultiplier.Value = m_PayoutMultipliers.Values.Aggregate((l, r) => l * r);
        }

        public void RemovePayoutMultiplier(string pool, double qty)
        {
            // Routes the amount to the same key AddPayoutMultiplier used, so the matching entry is
            // found.
            if (Math.Floor(qty) != qty)
                pool += "|fraction";

            if (!m_PayoutMultipliers.ContainsKey(pool))
                return;

            m_PayoutMultipliers[pool]  -= qty;

            // A pool at zero or below is dropped so that it does not zero the product. With no
            // pools left, the total returns to 1.
            if (m_PayoutMultipliers[pool] <= 0)
                m_PayoutMultipliers.Remove(pool);

            m_PayoutMultiplier.Value = m_PayoutMultipliers.Count == 0 ? 1 : m_PayoutMultipliers.Values.Aggregate((l, r) => l * r);
        }

        public void AddSpeedMultiplier(float qty)
        {
            // Keeps the same remaining fraction across the speed change: completion 4 with 2
            // remaining is 0.5, and after base 4 and speed 2 make completion 2, 1 remains.
            var prevProgress = TimeRemaining.Value / RealCompletionTime.Value;
            m_SpeedMultiplier.Value += qty;
            TimeRemaining.Value = RealCompletionTime.Value * prevProgress;
        }

        public void RemoveSpeedMultiplier(float qty)
        {
            m_SpeedMultiplier.Value -= qty;
        }

        public void Reset()
        {
            // Starts a fresh cycle at the full completion time under the current speed.
            TimeRemaining.Value = RealCompletionTime.Value;
        }

        public static GeneratorModel FromData(GeneratorData data)
        {
            // Generate goes through Clone() because AddGenerationQty mutates Generate.Qty. The
            // Cost array is assigned directly and is the same array the data holds.
            return new GeneratorModel()
            {
                Id = data.Id,
                Name = data.Name,
                ResourceType = data.ResourceType,
                GeneratorType = data.GeneratorType,
                Cost = data.Cost,
                CostGrowth = data.CostGrowth,
                Generate = data.Generate.Clone(),
                BaseCompletionTime = data.BaseCompletionTime,
                UnlockCondition = data.UnlockCondition,
                VisibleCondition = data.VisibleCondition,
                UpgradeCost = data.UpgradeCost,
                UpgradeMultiplier = data.UpgradeMultiplier,
                UpgradeRateIncrease = data.UpgradeRateIncrease,
                CritData = data.Crit
            };
        }

        public override string ToString()
        {
            return string.Format("GeneratorModel id=[{0}]", Id);
        }
    }
}
