/*
 * Describes one unlock and its reward, with an ordering that sorts unlocks by reward resource and
 * then by first unlock threshold.
 */
namespace AdComm
{
    public class UnlockModel
    {
        public string Id;
        public string Name;
        public Resources.ResourceModel Group; 
        public ConditionModel[] UnlockConditions;
        public RewardModel Reward;
        public string Quote;
        public AwardState State;

        public UnlockModel ShallowCopy()
        {
            return (UnlockModel)this.MemberwiseClone();
        }
    }

    public static class UnlockModelExtension
    {
        public static int CompareTo( this UnlockModel model1, UnlockModel model2 )
        {
            // Both RewardIds must resolve through Resources.Get. On a tie, each model needs at
            // least one unlock condition, because element 0 is read.
            int resourceComp = Resources.Get( model1.Reward.RewardId ).CompareTo( Resources.Get( model2.Reward.RewardId ) );

            if( resourceComp == 0 )
            {
                return model1.UnlockConditions[0].Threshold.CompareTo( model2.UnlockConditions[0].Threshold );
            }

            return resourceComp;
        }
    }

}
