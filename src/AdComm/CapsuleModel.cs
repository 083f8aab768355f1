/*
 * Wraps a CapsuleData record with two reactive counters that start at zero; FromData only sets
 * BaseData, so other code must drive the counters.
 */
using UniRx;
using Adic;

namespace AdComm
{
    public class CapsuleModel
    {
        public CapsuleData BaseData;

        public ReactiveProperty<int> CurrentRunCount = new ReactiveProperty<int>();

        public ReactiveProperty<int> DailyDropCount = new ReactiveProperty<int>();

        public static CapsuleModel FromData(CapsuleData data)
        {
            return new CapsuleModel
            {
                BaseData = data,
            };
        }

        public override string ToString()
        {
            return this.BaseData.ToString();
        }
    }
}
