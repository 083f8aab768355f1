/*
 * Plain record of medals claimed and the reward and piggy-bank amounts.
 */
namespace AdComm
{
    public class MedalRewardModel
    {
        public int MedalsClaimed;
        public double Reward;
        public double PiggyBank;
    }
}
