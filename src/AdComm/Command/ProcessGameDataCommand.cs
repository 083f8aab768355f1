/*
 * Turns downloaded game-data JSON into the runtime definitions held by a DataService and the
 * static Resources registry. Deserialization uses CustomPocoJsonSerializerStrategy, and a failure
 * is logged and reported before any state changes. Sections are processed in a fixed order.
 * Resources come first, because generators, unlocks, medals and cost data look resources up by id
 * through Resources.Get. Generators come before experiments, because experiment reward targets are
 * derived from the generator list.
 */
using Adic;
using PlayFab;
using AdComm.JsonData;
using System.Collections.Generic;
using AdComm.Service;
using System;
using System.Linq;
using UnityEngine;

namespace AdComm.Command
{
	public class ProcessGameDataCommand : Adic.Command
	{
		public ProcessGameDataCommand ()
		{

		}

		public override void Execute (params object[] parameters)
		{
			var dataService = (DataService)parameters [0];
			var jsonData = (string)parameters [1];
			var onError = (Action<Exception>)parameters [2];

			ProcessGameData (dataService, jsonData, onError);
		}

		private void ProcessGameData (DataService dataService, string jsonData, Action<Exception> onError)
		{
			var logger = Platforms.Logger.Logger.GetLogger (this);

			logger.Debug ("Processing game data...");

			// convert the downloaded JSON to a model using PlayFab's JSON library

			JsonData.JsonData gameData;
			try{
				logger.Trace ("Deserializing JSON data...");
				gameData = PlayFab.Json.JsonWrapper.Instance.DeserializeObject<JsonData.JsonData>(jsonData,new CustomPocoJsonSerializerStrategy(logger));
			} catch(Exception ex) {
				Debug.LogException (ex);
				// Returning here leaves Resources and the DataService untouched, so a parse
				// failure keeps whatever they held before.
				onError (ex);
				return;
			}

			// Only the static registry is cleared. The DataService lists below are appended to, so
			// running this twice on the same instance adds every entry again.
			Resources.Clear ();

			logger.Trace ("Processing resources...");
			// process resources
			foreach (var data in gameData.Resources)
			{
				Resources.Add (data);
				dataService.Resources.Add (data);
			}

			logger.Trace ("Processing generators...");
			// process generators
			foreach (var genData in gameData.Generators) {
				var newGen = new GeneratorData ();
				newGen.Id = genData.Id;
				newGen.Name = genData.Name;
				newGen.ResourceType = Resources.Get (genData.ResourceType);
				newGen.GeneratorType = genData.GeneratorType;
				// Costs pass through CostDataHelper, which resolves resource ids against the
				// registry filled above and passes null through.
				newGen.Cost = genData.Cost.Convert();
				newGen.CostGrowth = genData.CostGrowth;
				newGen.Generate = genData.Generate.Convert();
				newGen.BaseCompletionTime = genData.BaseCompletionTime;
				newGen.VisibleCondition = new ConditionModel(){
					ConditionType = ConditionModel.EConditionType.ResourceQuantity,
					ResourceModel = Resources.Get(genData.VisibleConditionResource),
					Threshold = genData.VisibleConditionThreshold
				};
				newGen.UnlockCondition = new ConditionModel(){
					ConditionType = ConditionModel.EConditionType.ResourceQuantity,
					ResourceModel = Resources.Get(genData.UnlockConditionResource),
					Threshold = genData.UnlockConditionThreshold
				};
				newGen.IncludeInAll = genData.IncludeInAll;
				newGen.UpgradeCost = genData.UpgradeCost.Convert();
				newGen.UpgradeMultiplier = genData.UpgradeMultiplier;
				newGen.UpgradeRateIncrease = genData.UpgradeRateIncrease;
				newGen.Crit = genData.Crit;

				// Crit values arrive as percentages and are scaled to fractions in place, so 5
				// becomes 0.05. A generator without crit data keeps null.
				if (newGen.Crit != null)
				{
					newGen.Crit.ChancePercent *= 0.01F;
					newGen.Crit.RangePercent *= 0.01F;
				}

				dataService.Generators.Add (newGen);
			}

			logger.Trace ("Processing experiments...");
			foreach (var exp in gameData.Experiments) {
				var newExp = new ExperimentModel ();

				newExp.Id = exp.Id;
				newExp.Type = exp.Type;
				newExp.Name = exp.Name;
				newExp.UnlockGenerator = exp.UnlockGenerator;
				newExp.IconKey = exp.IconKey;
				newExp.Lifespan = exp.Lifespan;
				newExp.Lifetime = (uint)exp.Lifetime;
				newExp.MultiPurchase = exp.MultiPurchase;
				newExp.RewardPool = exp.Id;
				newExp.Cost = exp.Cost;
				newExp.Description = exp.Description;
				newExp.Rewards = new ExperimentRewardModel[exp.Rewards.Length];

				for (int i = 0; i < exp.Rewards.Length; i++) {
					var rewardRow = exp.Rewards [i];

					var newReward = new ExperimentRewardModel () {
						Type = rewardRow.Type,
						Value = rewardRow.Value,
						Description = rewardRow.Description
					};

					IEnumerable<GeneratorData> resources;

					// The first matching rule picks the target generators. AllResources takes
					// those flagged IncludeInAll; otherwise a non-empty ResourceGroup matches the
					// produced resource's group; otherwise SingleResource matches one resource id.
					if (rewardRow.AllResources) {
						resources = dataService.Generators.Where (v => v.IncludeInAll);
					} else {
						if (!string.IsNullOrEmpty(rewardRow.ResourceGroup)) {
							resources = dataService.Generators.Where (v => v.ResourceType.Group == rewardRow.ResourceGroup);
						} else {
							resources = dataService.Generators.Where (v => v.ResourceType.Id == rewardRow.SingleResource);
						}
					}

					// Several generators can produce the same resource, so their resources are
					// deduplicated and then ordered by Order.
					newReward.Resources = resources
						.Select<GeneratorData,Resources.ResourceModel> (v => v.ResourceType)
						.Distinct ()
						.OrderBy (v => v.Order)
						.ToList();

					newExp.Rewards [i] = newReward;
				}

				// Currency names map to resource codes, "Scientist" to "SC" and "Gold" to "GO";
				// any other value leaves Currency at its default.
				switch (exp.Currency) {
				case "Scientist":
					newExp.Currency = "SC";
					break;
				case "Gold":
					newExp.Currency = "GO";
					break;
				default:
					break;
				}

				dataService.Experiments.Add (newExp);
			}

			// Unlocks are added in data order and sorted once after the loop with
			// UnlockModelExtension.CompareTo.
			logger.Trace ("Processing unlocks...");
			foreach (var unlock in gameData.Unlocks) {
				var newUnlock = new UnlockModel ();

				newUnlock.Id = unlock.Id;
				newUnlock.Name = unlock.Name;
				newUnlock.Group = Resources.Get (unlock.Group);
				// Only the first entry of Rewards is kept, so each unlock needs at least one
				// reward.
				newUnlock.Reward  = unlock.Rewards [0];
				newUnlock.Quote = unlock.Quote;
				newUnlock.UnlockConditions = new[] {
					new ConditionModel ()
				    {
				        ConditionType = ConditionModel.EConditionType.ResourceQuantity,
				        ResourceModel = Resources.Get (unlock.UnlockConditionResource),
				        Threshold = unlock.UnlockConditionThreshold
				    }
				};

				dataService.Unlocks.Add (newUnlock);
			}

			// sort unlocks
			dataService.Unlocks.Sort (UnlockModelExtension.CompareTo);

			logger.Trace ("Processing medal sprite data...");

			// This is Unity's Resources.Load, not the game's Resources class; sprite names from
			// the JSON are keys into this asset's Sprites.
			var spriteData = UnityEngine.Resources.Load<MedalSpriteData> ("Data/Misc/MedalSpriteData");

			logger.Trace ("Processing medals...");
			foreach (var medalData in gameData.Medals) {
				var newMedal = new MedalModel ();
				newMedal.Id = medalData.Id;
				newMedal.Name = medalData.Name;
				newMedal.Group = Resources.Get(medalData.Group);
				newMedal.TopSprite = spriteData.Sprites[medalData.TopSprite];
				newMedal.ResourceSprite = spriteData.Sprites[medalData.MiddleSprite];
				newMedal.BottomSprite = spriteData.Sprites[medalData.BottomSprite];
				newMedal.UnlockConditions = medalData.Conditions;
				newMedal.Achievement = medalData.Achievement;

				dataService.Medals.Add (newMedal);
			}

			logger.Trace ("Processing crates...");
			foreach (var crate in gameData.Crates) {
				var newCrate = new CapsuleData ();
				newCrate.Id = crate.Id;
				newCrate.Name = crate.Name;
				newCrate.LowerRunCount = crate.LowerRunCount;
				newCrate.UpperRunCount = crate.UpperRunCount;
				newCrate.MaximumDailyDrops = crate.MaximumDailyDrops;
				newCrate.AdDoubleEnabled = crate.AdDoubleEnabled;
				newCrate.Rewards = crate.Rewards;

				dataService.Crates.Add (newCrate);
			}

			logger.Trace ("Processing Ads...");
			dataService.Ads.AddRange (gameData.Ads);
			dataService.Tvs.AddRange (gameData.Tvs);

			logger.Trace ("Processing Store...");
			dataService.Store.AddRange (gameData.Store);

			logger.Trace ("Processing Segments...");
			dataService.Segments.AddRange (gameData.Segments);

			logger.Trace ("Processing Prestige Tiers...");
			dataService.PrestigeTiers.AddRange (gameData.PrestigeTiers);
	
			logger.Trace ("Processing Medal Rewards...");
			dataService.MedalRewards.AddRange (gameData.MedalRewards);

			logger.Debug ("Processing complete.");
		}
	}

	/// <summary>
	/// Adjusts PlayFab's POCO deserialization for string values. Enums are parsed by name, empty
	/// Guid strings become Guid.Empty, and format errors are rethrown with the value and target
	/// type in the message.
	/// </summary>
	public class CustomPocoJsonSerializerStrategy : PlayFab.Json.PocoJsonSerializerStrategy
	{
		private Platforms.Logger.Logger logger;

		public CustomPocoJsonSerializerStrategy() : this(null) {
		}

		public CustomPocoJsonSerializerStrategy(Platforms.Logger.Logger logger) {
			this.logger = logger;
		}

		public override object DeserializeObject (object value, Type type)
		{
			if (type == null) throw new ArgumentNullException("type");
			string str = value as string;
			
			// The Guid check runs before the null check, so a null or empty value for a Guid gives
			// Guid.Empty, not null.
			if (type == typeof (Guid) && string.IsNullOrEmpty (str))
				return default (Guid);
			
			if (value == null)
				return null;
			
			// Non-string values (numbers, objects, arrays) and empty strings go straight to the
			// base strategy.
			if (string.IsNullOrEmpty (str))
				return base.DeserializeObject (value, type);
			
			// Enum.Parse is case-sensitive and also accepts numeric strings. An unknown name
			// throws ArgumentException, which the catch below does not wrap.
			if (type.GetTypeInfo().IsEnum)
				return Enum.Parse (type, str);
			
			try {
                return base.DeserializeObject (str, type);
			} catch (FormatException fe)
			{
				// The new exception carries only the original message, not the original exception
				// as its inner exception.
				var logEx = new FormatException (string.Format ("Unable to deserialize value [{0}] to type [{1}]: [{2}]", value, type, fe.Message));
				if (logger != null)
					logger.Exception (logEx);
				throw logEx;
			}
		}
	}
}
