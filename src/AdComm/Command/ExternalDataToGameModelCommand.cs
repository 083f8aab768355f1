using UnityEngine;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System.Linq;
using Platforms;
using UniRx;
using System;
using AdComm.JsonData;
using Platforms.Logger;

namespace AdComm.Command {

	/// <summary>
	/// Copies the loaded save and settings into the live game model; call once, after the model
	/// holds its configured data.
	/// </summary>
	public class ExternalDataToGameModelCommand {

        DataService.ExternalDataModel externalData;
		ExperimentRunnerService experimentRunner;
		GameModel gameModel;

		public ExternalDataToGameModelCommand(DataService.ExternalDataModel externalData, GameModel gameModel, ExperimentRunnerService experimentRunner) {
            this.externalData = externalData;
			this.gameModel = gameModel;
			this.experimentRunner = experimentRunner;
        }

        public void Execute() {
			var savedData = this.externalData.SaveGameModel;
			var virtualCurrency = this.externalData.VirtualCurrency;


			// Saved resources unknown to the model are registered as new dynamic resources instead
			// of being dropped.
			for (int i = 0; i < savedData.Resources2Length; i++) {
				var savedResource = savedData.Resources2(i);
				if (savedResource.HasValue) {
					try {
						this.gameModel.Resources[Resources.Get(savedResource.Value.Id)].Value = savedResource.Value.Qty;
					} catch (KeyNotFoundException) {
						var newDynamicResource = new Resources.ResourceModel();
						newDynamicResource.Id = savedResource.Value.Id;

						Resources.Add(newDynamicResource);
						this.gameModel.Resources.Add(newDynamicResource, new UniRx.ReactiveProperty<double>(savedResource.Value.Qty));
					}
				}
			}

			//Go Currency (From virtual currency)
			ReactiveProperty<double> go;
			// The GO balance comes from PlayFab virtual currency, overriding any saved quantity; a
			// missing entry sets it to 0.
			if(this.gameModel.Resources.TryGetValue(Resources.GetByCurrency("GO"), out go)) {
				go.Value = virtualCurrency.TryGetValue("GO", 0);
			}

			for (int i = 0; i < savedData.GeneratorsLength; i++) {
                var savedGen = savedData.Generators(i);
                if (savedGen.HasValue) {
					// Saved generators without a model entry by name are ignored.
					var gen = this.gameModel.Generators.Find(v => v.Name == savedGen.Value.Name);
					if(gen != null) {
						// Clamped so a saved timer never exceeds the generator's full cycle.
						gen.TimeRemaining.Value = Mathf.Min(gen.BaseCompletionTime, savedGen.Value.TimeRemaining);
						gen.UpgradeLevel.Value = savedGen.Value.UpgradeLevel;
						gen.CurrentState.Value = savedGen.Value.State;
						gen.Unlocked.Value = savedGen.Value.Unlocked;

						// A claim cannot be resumed after reload, so it is restored as complete.
						if (gen.CurrentState.Value == GeneratorState.Claiming) {
							Debug.LogWarningFormat("Generator [{0}] was in a claiming state, setting to complete", gen.Name);
							gen.CurrentState.Value = GeneratorState.Complete;
						}
					}

					
                }
            }

			for (int i = 0; i < savedData.UnlocksLength; i++) {
				var savedUnlock = savedData.Unlocks(i);
				if (savedUnlock.HasValue) {
					var unlock = savedUnlock.Value;
					// Saved numeric ids become base-36 text padded to five characters to match
					// model ids; ad ids below are not padded.
					string unlockId = Base36Helper.Encode (unlock.Id).PadLeft (5, '0');

					var unlockModel = this.gameModel.Unlocks.Find(v => v.Id == unlockId);
					if (unlockModel != null) {
						unlockModel.State = savedUnlock.Value.State;
					}
				}
			}

			for (int i = 0; i < savedData.MedalsLength; i++) {
				var savedMedal = savedData.Medals(i);
				if (savedMedal.HasValue) {
					var medal = savedMedal.Value;
					string medalId = Base36Helper.Encode (medal.Id).PadLeft (5, '0');

					var medalModel = this.gameModel.Medals.Find(v => v.Id == medalId);

					if (medalModel != null) {
						medalModel.State = savedMedal.Value.State;
					}
				}
			}

			for (int i = 0; i < savedData.CratesLength; i++) {
				var savedCrate = savedData.Crates(i);
				if (savedCrate.HasValue) {
					if(this.gameModel.Capsules.ContainsKey(savedCrate.Value.Id)) {
						this.gameModel.Capsules[savedCrate.Value.Id].DailyDropCount.Value = savedCrate.Value.DailyDropCount;
					}
				}
			}
			gameModel.CrateResetTimestamp = savedData.CrateReset;


			for (int i = 0; i < savedData.Ads2Length; i++) {
				var savedAd = savedData.Ads2(i);
				if (savedAd.HasValue) {
					Ad2 ad = savedAd.Value;
					string adId = Base36Helper.Encode(ad.Id);
					AdModel adModel = this.gameModel.Ads.Find (v => v.Id == adId);
					if(adModel != null) {
						adModel.TimeRemaining.Value = savedAd.Value.TimeRemaining;
						adModel.CurrentViews.Value = savedAd.Value.CurrentViews;
						adModel.ViewsToLimit.Value = savedAd.Value.ViewsToLimit;
					}
				}
			}

			// Tutorials are added to what is already there, never cleared first.
			for(int i = 0; i < savedData.TutorialsLength; i++) {
				var tutorial = savedData.Tutorials(i);
				if(tutorial == null) {
					continue;
				}
				this.gameModel.CompletedTutorials.Add(tutorial);
			}
			gameModel.TutorialCheckpoint = savedData.TutorialCheckpoint ?? string.Empty;

			for (int i = 0; i < savedData.ExperimentsLength; i++) {
				var savedExperiment = savedData.Experiments(i);
				if(!savedExperiment.HasValue) {
					continue;
				}

				var expBacking = this.gameModel.Experiments.Find(v => v.Id == savedExperiment.Value.Id);
				if(expBacking == null) {
					continue;
				}

				// Active count is at least 1 even if the save holds 0.
				expBacking.ActiveCount = Math.Max(savedExperiment.Value.ActiveCount, 1);
				if (expBacking.Lifespan == ExperimentModel.ELifespan.Permanent) {
					this.experimentRunner.WirePermanentExperiment(expBacking, expBacking.ActiveCount);
				} else if (expBacking.Lifespan == ExperimentModel.ELifespan.Timed) {
					this.experimentRunner.WireTimedExperiment(expBacking, savedExperiment.Value.TimeRemaining, expBacking.ActiveCount);
				}
			}

			for (var i = 0; i < savedData.StatisticsLength; i++) {
				var savedStat = savedData.Statistics(i);
				if(!savedStat.HasValue) {
					continue;
				}

				// Unknown stat ids are added rather than rejected.
				try {
					gameModel.Stats[savedStat.Value.Id].Value = savedStat.Value.Value;
				} catch (KeyNotFoundException) {
					gameModel.Stats.Add(savedStat.Value.Id, new ReactiveProperty<double>(savedStat.Value.Value));
				}
			}

			for (var i = 0; i < savedData.FlagsLength; ++i) {
				var savedFlag = savedData.Flags(i);
				if(!savedFlag.HasValue) {
					continue;
				}
				gameModel.Flags[savedFlag.Value.Id] = savedFlag.Value.Value;
			}

			// Saved times are treated as UTC.
			gameModel.SaveTime = new DateTimeOffset(savedData.SaveTime, TimeSpan.Zero);
			gameModel.LoadTime = this.externalData.LoadTime;
			// Saves count on from the loaded one, so the newest of the two stores keeps the higher version.
			gameModel.SaveVersion = savedData.SaveVersion;

			// Missing volume settings default to full volume.
			gameModel.MasterVolume.Value = this.externalData.Volumes.TryGetValue("master", 1f);
			gameModel.MusicVolume.Value = this.externalData.Volumes.TryGetValue("music", 1f);
			gameModel.SfxVolume.Value = this.externalData.Volumes.TryGetValue("sfx", 1f);

			gameModel.IsFemale.Value = savedData.IsFemale;

			gameModel.PrestigeTier.Value = savedData.PrestigeTier;
			gameModel.ViewedNewsTime = new DateTimeOffset(savedData.ViewedNewsTime, TimeSpan.Zero);
			gameModel.PiggyBank.Value = Convert.ToDouble(savedData.PiggyBank);
			gameModel.BuyModifierIndex.Value = savedData.BuyModifierIndex;


            // Promos are appended, so running this twice duplicates them.
            for (int i = 0; i < savedData.StorePromosLength; i++) {
                var promo = savedData.StorePromos(i);
                if(!promo.HasValue) {
                    continue;
                }
                gameModel.StorePromos.Add(new StorePromoModel(promo.Value));
            }

			//This is a hot fix
			if(!gameModel.Flags.ContainsKey("EXPERIMENT_RESET_PURCHASED")) {
				var resetExp = gameModel.Experiments.FirstOrDefault(exp => exp.Id == "EX157");
				if(resetExp != null) {
					resetExp.Cost = 0;
				}
			}
        }
    }
}
