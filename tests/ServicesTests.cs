/*
 * Tests services outside the scenes: NavigationService on a minimal ServicesRoot, and
 * GameController started through a real GameRoot on balance data loaded into a fresh
 * DataService.Instance. LoadData must run before StartGame. It resets the engine loop, the static
 * container data, the ReplayBroker and the DataService singleton, so nothing from an earlier test
 * reaches the new game. Time moves forward with Run in fixed frames, and Dispose destroys the
 * GameRoot and clears the DataService singleton again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Adic;
using Adic.Container;
using AdComm.Command;
using UniRx;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>
	/// Binds the services that NavigationService's tests need as GameRoot does.
	/// </summary>
	public class ServicesRoot : ContextRoot
	{
		/// <summary>
		/// Set in SetupContainers, so it is usable only after the component has been added.
		/// </summary>
		public IInjectionContainer Container;

		public override void SetupContainers()
		{
			Container = AddContainer<InjectionContainer>();
			// One NavigationService per container, so every resolve returns the same instance.
			Container.Bind<NavigationService>().ToSingleton();
		}

		public override void Init() { }
	}

	public class ServicesTests : IDisposable
	{
		GameRoot gameRoot;

		/// <summary>
		/// Destroys the game's root, which disposes its container and with it the services' broker
		/// subscriptions, and leaves a fresh DataService.Instance for the next game.
		/// </summary>
		public void Dispose()
		{
			if (gameRoot != null)
			{
				UnityEngine.Object.DestroyImmediate(gameRoot.gameObject);
			}
			NewDataServiceInstance();
		}

		internal static void NewDataServiceInstance()
		{
			// Reflection nulls the private static _instance field, so the next
			// DataService.Instance access starts a new instance.
			typeof(DataService).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		static ServicesRoot Boot()
		{
			EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "adcomm-services-test"));
			// The static container data is cleared before a new root is added, so the root builds
			// its containers afresh.
			ContextRoot.containersData = null;
			return new GameObject("root").AddComponent<ServicesRoot>();
		}

		/// <summary>
		/// Loads the balance data into a fresh DataService.Instance (the game loads it once a run),
		/// as the loading scene leaves it.
		/// </summary>
		static DataService LoadData()
		{
			EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "adcomm-services-test"));
			ContextRoot.containersData = null;
			// No start replayed from an earlier test's game reaches this one's services before it starts.
			((ReplayBroker)ReplayBroker.Default).Reset();
			NewDataServiceInstance();
			var json = UnityEngine.Resources.Load<TextAsset>(DataService.GAME_DATA_RESOURCE_PATH).text;
			// The error callback rethrows, so bad balance data fails the test instead of leaving
			// DataService partly filled.
			new ProcessGameDataCommand().Execute(DataService.Instance, json, (Action<Exception>)(e => { throw e; }));
			return DataService.Instance;
		}

		/// <summary>
		/// Starts the game controller as the Game scene does, with GameRoot's bindings.
		/// </summary>
		GameController StartGame()
		{
			gameRoot = new GameObject("GameRoot").AddComponent<GameRoot>();
			// The controller is resolved from GameRoot's first container with its bindings, and
			// Init must be called before its model is used.
			var game = gameRoot.containers[0].Resolve<GameController>();
			game.Init();
			return game;
		}

		static void Run(float seconds, float step = 0.25f)
		{
			// The 1e-4 margin keeps float rounding from adding a frame: with 0.25 steps,
			// Run(0.75f) runs three frames and Run(1f) runs four.
			for (var t = 0f; t < seconds - 1e-4f; t += step)
			{
				EngineLoop.Frame(step);
			}
		}

		[Fact]
		public void RunningGeneratorCompletesOnTheClockAndItsYieldReachesTheResource()
		{
			LoadData();
			var game = StartGame();
			var potatoes = game.Model.Resources[Resources.Get("Potato")];
			var farmer = game.Model.GeneratorMap[Resources.Get("Farmer")];
			// The farmer finishes a cycle every 1 s, so there are no potatoes at 0.75 s, one yield
			// at 1 s and two yields at 2 s.
			Assert.Equal(1f, farmer.RealCompletionTime.Value);

			Run(0.75f);
			Assert.Equal(0, potatoes.Value);
			Run(0.25f);
			Assert.Equal(farmer.YieldAmount.Value, potatoes.Value);
			Run(1f);
			Assert.Equal(2 * farmer.YieldAmount.Value, potatoes.Value);
		}

		[Fact]
		public void OfflineTimeRunsATimedExperimentAtOnceAndEndsItsBonusAtExpiry()
		{
			var data = LoadData();
			var save = new GameModel();
			// The save is built the way the game initializes a model, from the loaded data.
			new InitializeGameModelCommand
			{
				RawCrateDropData = data.Crates, RawGeneratorData = data.Generators, RawUnlockData = data.Unlocks,
				RawExperimentData = data.Experiments, RawMedalData = data.Medals, RawAdData = data.Ads,
			}.Execute(save);
			// Saved 100 s ago, with Propaganda (double payout) 60 s from its expiry.
			var saved = save.Experiments.Find(e => e.Id == "EX210");
			saved.TimeRemaining.Value = 60;
			saved.ActiveCount = 1;
			save.SaveVersion = 1;
			save.SaveTime = DateTimeOffset.UtcNow.AddSeconds(-100);
			// The serialized save goes into ExternalData, so the started game loads it as its
			// saved state and applies the 100 s since SaveTime.
			data.ExternalData.ConsumeBytes(new GameModelToByteArrayCommand(save, new List<ExperimentModel> { saved }).Execute());

			var game = StartGame();
			var propaganda = game.Model.Experiments.Find(e => e.Id == "EX210");
			Assert.False(propaganda.Active.Value);
			Assert.Equal(0f, propaganda.TimeRemaining.Value);
			// The farmer's 1 s cycle yields double for the first 60 s and single for the last 40 s
			// (the 1 ms slice at the expiry shifts one completion); 200 if the bonus outlived it.
			Assert.InRange(game.Model.Resources[Resources.Get("Potato")].Value, 157, 160);
		}

		[Fact]
		public void InitializingTheModelAgainKeepsOneEntryPerAdAndExperiment()
		{
			LoadData();
			var game = StartGame();
			var ads = game.Model.Ads.Count;
			var experiments = game.Model.Experiments.Count;
			// Running the init command again on the loaded model must not add duplicate ads or
			// experiments.
			game.InitializeGameModel.Execute(game.Model);
			Assert.Equal(ads, game.Model.Ads.Count);
			Assert.Equal(experiments, game.Model.Experiments.Count);
		}

		[Fact]
		public void ActiveTimePlayedCountsTheClockOnceWhateverTheStartsDelivered()
		{
			LoadData();
			var game = StartGame();
			var active = game.Model.Stats["Game.TimePlayed.Active"];
			var total = game.Model.Stats["Game.TimePlayed.Total"];
			// A second start event goes through the replaying broker on top of the game's own.
			ReplayBroker.Default.Publish(new GameController.GameStartedEvent());
			var activeBefore = active.Value;
			var totalBefore = total.Value;
			Run(2f);
			Assert.True(total.Value > totalBefore);
			// Over 2 s, active and total must grow by the same amount to three decimals; the
			// equality fails if the extra start makes the active time count twice.
			Assert.Equal(total.Value - totalBefore, active.Value - activeBefore, 3);
		}

		[Fact]
		public void QuitIsCancelledUntilTheGameIsSavedAndThenGoesThrough()
		{
			LoadData();
			var game = StartGame();
			Run(1f);
			// Deleting the saved key makes the quit wait for a new save.
			PlayerPrefs.DeleteKey("gameModel");

			// The first frame after Quit shows it cancelled; within 20 frames the save is written
			// and the quit goes through.
			Application.Quit();
			EngineLoop.Frame();
			Assert.False(EngineLoop.HasQuit);

			for (var i = 0; i < 20 && !EngineLoop.HasQuit; i++) EngineLoop.Frame();
			Assert.True(EngineLoop.HasQuit);
			Assert.True(PlayerPrefs.HasKey("gameModel"));
		}

		[Fact]
		public void ModalThatCannotStackWaitsHiddenUntilTheOpenModalCloses()
		{
			// First shows. Second cannot stack, so it waits hidden. Asking for First again returns
			// the open instance. Loading can stack, so it shows on top.
			var nav = Boot().Container.Resolve<NavigationService>();
			var first = ModalPrefab("First", false);
			var second = ModalPrefab("Second", false);
			var loading = ModalPrefab("Loading", true);

			var shown = nav.CreateModal(first);
			Assert.True(shown.gameObject.activeSelf);
			var waiting = nav.CreateModal(second);
			Assert.False(waiting.gameObject.activeSelf);
			Assert.Same(shown, nav.CreateModal(first));
			Assert.True(nav.IsModalOrWindowActive(first));
			Assert.False(nav.IsModalOrWindowActive(second));
			var stacked = nav.CreateModal(loading);
			Assert.True(stacked.gameObject.activeSelf);
			nav.CloseModal();
			// Two frames let the Animator's Outro trigger send OnOutroFinished and the modal be
			// destroyed; Unity's == null is true for a destroyed object.
			EngineLoop.Frame();
			EngineLoop.Frame();
			Assert.True(stacked == null);
			Assert.False(waiting.gameObject.activeSelf);

			// The top modal's outro ends in OnOutroFinished, which unregisters and destroys it.
			nav.CloseModal();
			EngineLoop.Frame();
			EngineLoop.Frame();
			Assert.True(shown == null);
			// Second becomes visible only once First is gone.
			Assert.True(waiting.gameObject.activeSelf);
			Assert.True(nav.ModalsOpen);

			nav.CloseModal();
			EngineLoop.Frame();
			EngineLoop.Frame();
			Assert.False(nav.ModalsOpen);
		}

		[Fact]
		public void WindowReadyFiresWhenTheWindowIntroEndsAndAgainWhenTheOpenWindowIsAskedFor()
		{
			var nav = Boot().Container.Resolve<NavigationService>();
			var store = EngineLoop.BuildAsset(() =>
			{
				var go = new GameObject("Store");
				// Each trigger maps to the message sent when it finishes; WindowReady fires only
				// after OnIntroFinished, two frames after the window is created.
				go.AddComponent<Animator>().TriggerEvents.AddRange(new[]
				{
					new Animator.TriggerEvent { Trigger = "Intro", Message = "OnIntroFinished" },
					new Animator.TriggerEvent { Trigger = "Outro", Message = "OnOutroFinished" },
				});
				go.AddComponent<Window>();
				return go;
			});
			var ready = new List<Window>();
			nav.WindowReady.Subscribe(ready.Add);

			nav.CreateWindow(store);
			Assert.True(nav.WindowOpen);
			Assert.Empty(ready);
			EngineLoop.Frame();
			EngineLoop.Frame();
			Assert.Single(ready);

			// Asking for the open window fires WindowReady again at once with the same window
			// instead of creating another.
			nav.CreateWindow(store);
			Assert.Equal(2, ready.Count);
			Assert.Same(ready[0], ready[1]);

			nav.CloseWindow();
			// WindowOpen turns false right away on close, without waiting for the outro.
			Assert.False(nav.WindowOpen);
		}

		static GameObject ModalPrefab(string name, bool canStack)
		{
			return EngineLoop.BuildAsset(() =>
			{
				var go = new GameObject(name);
				go.AddComponent<Animator>().TriggerEvents.AddRange(new[]
				{
					new Animator.TriggerEvent { Trigger = "Intro", Message = "OnIntroFinished" },
					new Animator.TriggerEvent { Trigger = "Outro", Message = "OnOutroFinished" },
				});
				// CanStack decides whether the modal may show over an open one or must wait hidden
				// until it closes.
				go.AddComponent<LoadingModal>().CanStack = canStack;
				return go;
			});
		}
	}
}
