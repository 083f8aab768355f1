/*
 * Plain data for a capsule: run-count bounds, a daily drop cap, an ad-doubling switch and rewards
 * that pair an item id with an integer weight.
 */
using UnityEngine;


namespace AdComm
{
    public class CapsuleData
    {
        public string Id;
        public string Name;
        public int LowerRunCount;
        public int UpperRunCount;
        public int MaximumDailyDrops;
        public bool AdDoubleEnabled;
        public CrateReward[] Rewards;

        public override string ToString()
        {
            // A null Id prints as empty, so the output keeps its shape whether or not Id is set.
            return string.Format("CapsuleData Id=[{0}]", Id ?? string.Empty);
        }
    }
    
    public class CrateReward
    {
        public string ItemId;
        public int Weight;
    }
}
