/*
 * Plain data shapes for sections of the game-data JSON, filled by field name during
 * deserialization. Resources are named by string id here and resolved to resource models when
 * ProcessGameDataCommand builds the runtime data.
 */
using System.Collections.Generic;
using PlayFab;

namespace AdComm.JsonData {
	public class GeneratorDataJson {
		public string Id;
		public string Name;
		public string ResourceType;
		public GeneratorData.Type GeneratorType;
		public CostDataJson[] Cost;
		public double CostGrowth;
		public GenerateDataJson Generate;
		public float BaseCompletionTime;

		public string VisibleConditionResource;
		public double VisibleConditionThreshold;

		public string UnlockConditionResource;
		public double UnlockConditionThreshold;

		public bool IncludeInAll;
		public CostDataJson UpgradeCost;
		public double UpgradeMultiplier;
		public double UpgradeRateIncrease;

		/// <summary>
		/// Crit is copied by reference into GeneratorData, and its percentages are scaled by 0.01
		/// in place there.
		/// </summary>
		public GeneratorData.CritData Crit;
	}

	public class CostDataJson {
		public string Resource;
		public double Qty;
	}

	public class GenerateDataJson {
		public string Resource;
		public double Qty;
	}

	public class UnlockDataJson {
		public string Id;
		public string Name;
		public string Group;
		/// <summary>
		/// Only Rewards[0] is used when an UnlockModel is built.
		/// </summary>
		public RewardModel[] Rewards;

		public string UnlockConditionResource;
		public double UnlockConditionThreshold;

		public string Quote;
	}

	public class ExperimentDataJson {
		public string Id;
		public string Name;
		public string UnlockGenerator;
		/// <summary>
		/// Holds a name such as "Scientist" or "Gold", which processing maps to a resource code.
		/// </summary>
		public string Currency;
		public string IconKey;
		public ExperimentModel.ELifespan Lifespan;
		public int Lifetime;
		public bool MultiPurchase;
		public ExperimentModel.EType Type;
		public double Cost;
		public ExperimentRewardDataJson[] Rewards;
		public string Description;

		public override string ToString()
		{
			return string.Format("ExperimentDataJson Id=[{0}] Name=[{1}]", Id, Name);
		}
	}

	public class ExperimentRewardDataJson {
		public ExperimentModel.ERewardType Type;
		/// <summary>
		/// When targets are built, AllResources wins, then a non-empty ResourceGroup, then
		/// SingleResource.
		/// </summary>
		public bool AllResources;
		public string SingleResource;
		public string ResourceGroup;
		public double Value;
		/// <summary>
		/// A non-empty Description is later replaced by a localized token keyed by the reward's
		/// index.
		/// </summary>
		public string Description;
	}

	public class MedalDataJson {
		public string Id;
		public string Name;
		public string Group;
		public ConditionModel[] Conditions;

		/// <summary>
		/// These are keys into the MedalSpriteData asset; MiddleSprite fills the medal's
		/// ResourceSprite.
		/// </summary>
		public string TopSprite;
		public string MiddleSprite;
		public string BottomSprite;
		public Dictionary<string, string> Achievement;
	}

	public class CrateDataJson  {
		public string Id;
		public string Name;
		/// <summary>
		/// Resource and Group are not copied into CapsuleData by ProcessGameDataCommand.
		/// </summary>
		public string Resource;
		public string Group;
	
		public int LowerRunCount;
		public int UpperRunCount;
		public int MaximumDailyDrops;
		
		public bool AdDoubleEnabled;
		
		public CrateReward[] Rewards;
	}

	public class TvDataJson {
		public string Id;
		public ConditionModel[] Conditions;
	}
	
	/// <summary>
	/// A store entry from the data; each platform product id is a fixed per-platform prefix
	/// followed by InternalId.
	/// </summary>
	public class StoreItemData {
		public const string APPLE_ID = "com.examplepublisher.mobile.adventurecommunist.";
		public const string ANDROID_ID = "com.examplepublisher.mobile.adventurecommunist.google.";
		public const string STEAM_ID = "ca.examplestudio.adventurecommunist.";
		
		public string InternalId;
		public string Name;
		public string ItemClass;
		public string Currency;
		public uint Price;
		public float Discount;
		public RewardModel[] Rewards;
		public PromoData PromoData;
		public string CustomData;
		public string[] Tags;
		public TriggerService.TriggerData[] Triggers;
		public double TriggerDelay;
		public string[] Segments;

		public string AppleId { get { return APPLE_ID + InternalId; }}
		public string AndroidId { get { return ANDROID_ID + InternalId; }}
		public string SteamId { get { return STEAM_ID + InternalId; }}
        /// <summary>
        /// ItemId is the Android-form id. LocalizeGameDataCommand matches catalog items on it to
        /// find the InternalId used in localization keys.
        /// </summary>
        public string ItemId { get { return AndroidId; } }
	}

	public class LegacyStoreIdJson {
		public string ItemId;
	}
}
