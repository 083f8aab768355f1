/*
 * Describes a player segment by id, name and priority, with trigger rules that each pair a metric
 * type with an operator string and a threshold, plus a reactive IsActive flag that starts false.
 */
using System.Collections.Generic;
using UniRx;

namespace AdComm
{
    public class SegmentModel
    {
        public class SegmentTriggerData
        {
            public enum ESegmentType
            {
                NumberOfPurchases,
                TotalSpent,
                DaysSinceLastSpend,
                Rank
            }

            public ESegmentType Type;
            public string Operator;
            public double Value;
        }
        

        public string Id;
        public string Name;
        public List<SegmentTriggerData> Triggers;
        public int Priority;

        public ReactiveProperty<bool> IsActive = new BoolReactiveProperty();
    }
}
