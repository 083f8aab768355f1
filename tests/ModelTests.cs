/*
 * Tests how balance data becomes the game's lists and model, and how a model is saved and loaded.
 * LoadBalanceData parses the game data shipped in Unity Resources into a DataService, failing on
 * any reported error. NewModel builds a fresh GameModel from those lists, and Save turns a model
 * into bytes with the given experiments recorded as active. Loading feeds the bytes to the
 * external data, then converts them back into a model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AdComm.Command;
using UniRx;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	public class ModelTests
	{
		static void Reset()
		{
			EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "adcomm-model-test"));
		}

		static DataService LoadBalanceData()
		{
			Reset();
			var data = new DataService();
			var json = UnityEngine.Resources.Load<TextAsset>(DataService.GAME_DATA_RESOURCE_PATH).text;
			Exception error = null;
			// Errors come back through the callback and not as a thrown exception, so the test
			// captures and checks them.
			new ProcessGameDataCommand().Execute(data, json, (Action<Exception>)(e => error = e));
			Assert.Null(error);
			return data;
		}

		static GameModel NewModel(DataService data)
		{
			var model = new GameModel();
			new InitializeGameModelCommand
			{
				RawCrateDropData = data.Crates, RawGeneratorData = data.Generators, RawUnlockData = data.Unlocks,
				RawExperimentData = data.Experiments, RawMedalData = data.Medals, RawAdData = data.Ads,
			}.Execute(model);
			return model;
		}

		static byte[] Save(GameModel model, params ExperimentModel[] activeExperiments)
		{
			// The list passed in is the set of experiments that the save marks as active.
			return new GameModelToByteArrayCommand(model, new List<ExperimentModel>(activeExperiments)).Execute();
		}

		[Fact]
		public void BalanceDataBecomesTheGameLists()
		{
			var data = LoadBalanceData();

			Assert.Equal("SC", Resources.Get("Scientist").CurrencyCode);
			Assert.Contains(data.Generators, g => g.GeneratorType == GeneratorData.Type.Manual && g.Generate.Resource == Resources.Get("Potato"));
			Assert.Equal(Resources.Get("Farmer"), data.Experiments.Find(e => e.Id == "EX001").Rewards[0].Resources[0]);
			Assert.Equal("GO", data.Experiments.Find(e => e.Id == "EX157").Currency);
			Assert.Equal(Resources.Get("Farmer"), data.Unlocks.Find(u => u.Id == "UN001").UnlockConditions[0].ResourceModel);
			Assert.Equal("medal_top_bronze", data.Medals.Find(m => m.Id == "ME001").TopSprite.name);
			var crate = Assert.Single(data.Crates);
			Assert.Equal("drop.Capsule", crate.Id);
			Assert.Single(crate.Rewards);
			// The single crate also becomes an entry in a new model's Capsules.
			Assert.Contains("drop.Capsule", NewModel(data).Capsules.Keys);
		}

		[Fact]
		public void SavedModelLoadsBackEqual()
		{
			var data = LoadBalanceData();
			var model = NewModel(data);
			model.Resources[Resources.Get("Potato")].Value = 1234.5;
			var farmer = model.GeneratorMap[Resources.Get("Farmer")];
			farmer.UpgradeLevel.Value = 2;
			farmer.CurrentState.Value = GeneratorState.Running;
			farmer.TimeRemaining.Value = 0.5f;
			farmer.Unlocked.Value = UnlockState.Unlocked | UnlockState.New;
			var commune = model.GeneratorMap[Resources.Get("Commune")];
			// A claiming generator is the one state here that does not load back as it was saved.
			commune.CurrentState.Value = GeneratorState.Claiming;
			commune.Unlocked.Value = UnlockState.Visible;
			model.Flags["RATED"] = GameModel.FLAG_ON;
			model.Stats.Add("clicks", new ReactiveProperty<double>(7));
			model.CompletedTutorials.Add("intro");
			model.TutorialCheckpoint = "intro,Start,2";
			model.Medals.Find(m => m.Id == "ME001").State = AwardState.Claimed;
			var boost = model.Experiments.Find(e => e.Id == "EX210");
			boost.TimeRemaining.Value = 100;
			boost.ActiveCount = 1;
			model.SaveVersion = 3;
			// A fixed offset lets the loaded time be compared exactly.
			model.SaveTime = new DateTimeOffset(2020, 5, 1, 12, 0, 0, TimeSpan.Zero);
			model.PrestigeTier.Value = 2;
			model.PiggyBank.Value = 40;

			var external = new DataService().ExternalData;
			external.ConsumeBytes(Save(model, boost));
			var loaded = NewModel(data);
			// The runner is wired to the loaded generators and resources before the conversion, so
			// the saved boost can be started again on them.
			var runner = new ExperimentRunnerService();
			runner.WireGenerators(loaded.Generators);
			runner.WireResources(loaded.Resources);
			new ExternalDataToGameModelCommand(external, loaded, runner).Execute();

			Assert.Equal(1234.5, loaded.Resources[Resources.Get("Potato")].Value);
			var loadedFarmer = loaded.GeneratorMap[Resources.Get("Farmer")];
			Assert.Equal(2, loadedFarmer.UpgradeLevel.Value);
			Assert.Equal(GeneratorState.Running, loadedFarmer.CurrentState.Value);
			Assert.Equal(0.5f, loadedFarmer.TimeRemaining.Value);
			Assert.Equal(UnlockState.Unlocked | UnlockState.New, loadedFarmer.Unlocked.Value);
			// A claim cannot be resumed, so it loads as complete.
			Assert.Equal(GeneratorState.Complete, loaded.GeneratorMap[Resources.Get("Commune")].CurrentState.Value);
			Assert.Equal(UnlockState.Visible, loaded.GeneratorMap[Resources.Get("Commune")].Unlocked.Value);
			Assert.Equal(GameModel.FLAG_ON, loaded.Flags["RATED"]);
			Assert.Equal(7, loaded.Stats["clicks"].Value);
			Assert.Contains("intro", loaded.CompletedTutorials);
			Assert.Equal("intro,Start,2", loaded.TutorialCheckpoint);
			Assert.Equal(AwardState.Claimed, loaded.Medals.Find(m => m.Id == "ME001").State);
			var loadedBoost = loaded.Experiments.Find(e => e.Id == "EX210");
			// The boost is active again because it was saved in the active list.
			Assert.True(loadedBoost.Active.Value);
			Assert.Equal(100, loadedBoost.TimeRemaining.Value);
			Assert.Equal(3, loaded.SaveVersion);
			Assert.Equal(model.SaveTime, loaded.SaveTime);
			Assert.Equal(2, loaded.PrestigeTier.Value);
			Assert.Equal(40, loaded.PiggyBank.Value);
		}

		[Fact]
		public void OnlyASaveOfHigherVersionReplacesTheHeldOne()
		{
			Reset();
			var external = new DataService().ExternalData;
			// An empty model is enough, because only the version is compared.
			var save = new GameModel();

			save.SaveVersion = 5;
			external.ConsumeBytes(Save(save));
			save.SaveVersion = 3;
			// A lower version than the held 5 is ignored.
			external.ConsumeBytes(Save(save));
			// Bytes that are not a save are skipped without an exception and leave the held save
			// in place.
			external.ConsumeBytes(Encoding.UTF8.GetBytes("not a save, no identifier"));
			Assert.Equal(5, external.SaveGameModel.SaveVersion);

			save.SaveVersion = 6;
			external.ConsumeBytes(Save(save));
			// A higher version replaces the held one.
			Assert.Equal(6, external.SaveGameModel.SaveVersion);
		}
	}
}
