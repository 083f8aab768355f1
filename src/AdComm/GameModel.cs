using System;
using System.Collections.Generic;
using UniRx;

namespace AdComm
{
    /// <summary>
    /// The live state of one player's game. Bound as a singleton; InitializeGameModelCommand fills it
    /// from the balance data, ExternalDataToGameModelCommand lays the save over it, and
    /// GameModelToByteArrayCommand writes it back. The collections are never replaced, only filled.
    /// </summary>
    public class GameModel
    {
        public const byte FLAG_ON = 1;
        public const byte FLAG_OFF = 0;

        public readonly Dictionary<Resources.ResourceModel, ReactiveProperty<double>> Resources = new Dictionary<Resources.ResourceModel, ReactiveProperty<double>>();

        /// <summary>
        /// Ordered by the generated resource's Order; GeneratorMap holds the same models by that resource.
        /// </summary>
        public readonly List<GeneratorModel> Generators = new List<GeneratorModel>();

        public readonly Dictionary<Resources.ResourceModel, GeneratorModel> GeneratorMap = new Dictionary<Resources.ResourceModel, GeneratorModel>();

        /// <summary>
        /// Keyed by CapsuleData.Id.
        /// </summary>
        public readonly Dictionary<string, CapsuleModel> Capsules = new Dictionary<string, CapsuleModel>();

        public readonly Dictionary<string, ReactiveProperty<double>> Stats = new Dictionary<string, ReactiveProperty<double>>();

        /// <summary>
        /// Values are FLAG_ON or FLAG_OFF.
        /// </summary>
        public readonly ReactiveDictionary<string, byte> Flags = new ReactiveDictionary<string, byte>();

        public readonly List<MedalModel> Medals = new List<MedalModel>();

        public readonly List<UnlockModel> Unlocks = new List<UnlockModel>();

        public readonly List<ExperimentModel> Experiments = new List<ExperimentModel>();

        public readonly List<AdModel> Ads = new List<AdModel>();

        public readonly List<StorePromoModel> StorePromos = new List<StorePromoModel>();

        public readonly HashSet<string> CompletedTutorials = new HashSet<string>();

        /// <summary>
        /// "name,block,index" of the running tutorial, empty when none.
        /// </summary>
        public string TutorialCheckpoint = string.Empty;

        /// <summary>
        /// Ticks of the next daily crate reset.
        /// </summary>
        public long CrateResetTimestamp;

        public int DataVersion;

        public int SaveVersion;

        public DateTimeOffset SaveTime;

        public DateTimeOffset LoadTime;

        public DateTimeOffset ViewedNewsTime;

        public readonly ReactiveProperty<bool> IsFemale = new ReactiveProperty<bool>();

        public readonly IntReactiveProperty PrestigeTier = new IntReactiveProperty();

        public readonly ReactiveProperty<double> PiggyBank = new ReactiveProperty<double>();

        public readonly ReactiveProperty<int> BuyModifierIndex = new ReactiveProperty<int>();

        public readonly ReactiveProperty<float> MasterVolume = new ReactiveProperty<float>(1f);

        public readonly ReactiveProperty<float> MusicVolume = new ReactiveProperty<float>(1f);

        public readonly ReactiveProperty<float> SfxVolume = new ReactiveProperty<float>(1f);
    }
}
