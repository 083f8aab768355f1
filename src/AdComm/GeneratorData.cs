/*
 * Plain data describing one generator: its resource, purchase costs, crit settings, what it
 * generates and the conditions for showing and unlocking it. Several fields appear in the
 * FullInspector editor only when the member named in their InspectorShowIf attribute returns true.
 * CostGrowth and UpgradeMultiplier start at 1, and BaseCompletionTime starts at one second.
 */
using System;
using FullInspector;
using UnityEngine;
using ConditionModel = AdComm.ConditionModel;

namespace AdComm
{
    public class GeneratorData
    {
        public string Id;
        public string Name;
        public Resources.ResourceModel ResourceType;
        public bool IncludeInAll;
        public Type GeneratorType;

        public CostData[] Cost;

        public CritData Crit;

        public GenerateData Generate;

        public ConditionModel VisibleCondition;
        public ConditionModel UnlockCondition;

        [InspectorShowIf("ShowUpgradeCost")]
        [InspectorHeader("Upgrade")]
        public CostData UpgradeCost;

        [InspectorShowIf("ShowUpgradeField")]
        public double UpgradeRateIncrease;

        /// <summary>
        /// The inspector limits CostGrowth to the range 1 to 10. Values set from code are not
        /// clamped by this attribute.
        /// </summary>
        [InspectorShowIf("ShowGrowthField")]
        [InspectorRange(1, 10)]
        public double CostGrowth = 1;

        // Time to complete in seconds
        [InspectorTooltip("Time to complete in seconds")]
        public float BaseCompletionTime = 1;

        [InspectorShowIf("ShowUpgradeField")]
        public double UpgradeMultiplier = 1;

        public class CostData
        {
            public Resources.ResourceModel Resource;
            public double Qty;
        }
        public class GenerateData
        {
            public Resources.ResourceModel Resource;
            public double Qty;

            /// <summary>
            /// The copy is field by field. Changing Qty on the copy leaves the original as it was,
            /// but Resource is the same ResourceModel reference in both.
            /// </summary>
            public GenerateData Clone()
            {
                var data = new GenerateData();
                data.Resource = Resource;
                data.Qty = Qty;
                return data;
            }
        }

        public class CritData
        {
            public double ChancePercent;
            public int Multiplier;
            public float RangePercent;
        }
        
        /// <summary>
        /// Manual has its own value, while Cycle shares Standard's value, so there are two distinct
        /// values behind three names.
        /// </summary>
        public enum Type
        {
            Standard,
            Manual,
            /// <summary>
            /// Cycle and Standard compare equal, so a switch cannot have both as separate case
            /// labels.
            /// </summary>
            Cycle = Standard // second name: the runner calls the repeating, non-manual generator Cycle.
        }
    }
}
