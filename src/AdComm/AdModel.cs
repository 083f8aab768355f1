using UniRx;

namespace AdComm
{
    public class AdModel
    {
        public enum EAdType { Industry, AdHoc, Capsule, Comrade, Tool }

        public enum EResetType { None, Hour, Daily, Now }

        public string Id;

        public EAdType AdType;

        public string IconKey;

        public string Name, Description;

        public int ViewLimit;

        public RewardModel[] Rewards;

        public EResetType ResetType;

        public float ResetValue;//this is here in case we need to have viewlimits reset after x seconds instead of daily or hourly.  This value is measured in seconds.

        /// <summary>
        /// Runtime state below is not copied by ShallowClone.
        /// </summary>
        public ReactiveProperty<float> TimeRemaining = new ReactiveProperty<float>();

        public ReactiveProperty<int> CurrentViews = new ReactiveProperty<int>();

        public ReactiveProperty<int> ViewsToLimit = new ReactiveProperty<int>();

        /**
         * Create a shallow copy of this ad model.
         */
        public AdModel ShallowClone()
        {
            // The Rewards array is shared with the source, while the reactive counters are new, so
            // the copy's views and timers start at their defaults.
            AdModel c = new AdModel();
            c.Id = Id;
            c.AdType = AdType;
            c.IconKey = IconKey;
            c.Name = Name;
            c.Description = Description;
            c.ViewLimit = ViewLimit;
            c.Rewards = Rewards;
            c.ResetType = ResetType;
            c.ResetValue = ResetValue;
            return c;
        }
    }
}
