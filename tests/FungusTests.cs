/*
 * Builds a small game in memory and a Game-scene FTUEController with one tutorial flowchart, then
 * steps frames to see how the game's Fungus commands run tutorials. StartGame resets the engine
 * and puts a container with the model and a condition service into ContextRoot.containersData.
 * Passing in the previous model plays a restart with the same saved state. AddTutorial builds the
 * controller and one Main block, and the tests append commands that run in list order.
 */
using System.Collections.Generic;
using System.IO;
using Adic;
using Adic.Container;
using AdComm.Extension.Fungus;
using Fungus;
using UniRx;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>Tutorials: an FTUEController with its tutorial flowcharts, run by the game's own Fungus commands.</summary>
	public class FungusTests
	{
		/// <summary>
		/// Kept between StartGame calls so a test's second session runs on the first session's
		/// model.
		/// </summary>
		GameModel model;
		Resources.ResourceModel gold;

		void StartGame(GameModel saved)
		{
			EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "adcomm-fungus-test"));
			// With no saved model, the resource list is cleared and holds only gold, starting at
			// 0.
			if (saved == null)
			{
				Resources.Clear();
				gold = new Resources.ResourceModel { Id = "gold", Singular = "Gold", Plural = "Gold", Action = "Earn" };
				Resources.Add(gold);
				saved = new GameModel();
				saved.Resources[gold] = new ReactiveProperty<double>(0);
			}
			model = saved;
			var conditions = new ConditionService();
			conditions.WireData(model, null, new Dictionary<string, ExperimentModel>());
			var container = new InjectionContainer();
			container.Bind<GameModel>().To(model);
			container.Bind<IConditionService>().To(conditions);
			ContextRoot.containersData = new List<ContextRoot.InjectionContainerData> { new ContextRoot.InjectionContainerData(container, true) };
		}

		// The Game scene's FTUEController with one tutorial flowchart; its block "Main" starts on "Begin".
		Block AddTutorial(string name)
		{
			var ftue = new GameObject("FTUE");
			ftue.tag = "FTUEController";
			var set = new GameObject("Tutorials");
			set.transform.SetParent(ftue.transform);
			var controller = ftue.AddComponent<FTUEController>();
			controller.TutorialSet = set;
			controller.TutorialAnimator = ftue.AddComponent<Animator>();
			controller.FTUEModalIgnoreList = new List<GameObject>();
			controller.FTUEBypassFlagKeysAndValues = new List<FTUEController.FlagKeyValueItem>();

			var tutorial = new GameObject(name);
			tutorial.transform.SetParent(set.transform);
			tutorial.AddComponent<Flowchart>();
			var block = tutorial.AddComponent<Block>();
			block.BlockName = "Main";
			block.MessageReceived = "Begin";
			var start = tutorial.AddComponent<TutorialStartController>();
			// Empty condition lists let the tutorial start without waiting on anything.
			start.StartConditions = new ConditionModel[0];
			start.DisableConditions = new ConditionModel[0];
			start.FTUEModalExceptionList = new List<GameObject>();
			start.TutorialsToDisableOnThisStarting = new List<TutorialStartController>();
			return block;
		}

		void SetFlag(Block block, string key)
		{
			var command = block.gameObject.AddComponent<AdcommSetFlag>();
			command.FlagKey = key;
			block.CommandList.Add(command);
		}

		static void Frames(int n)
		{
			for (var i = 0; i < n; i++) EngineLoop.Frame();
		}

		[Fact]
		public void TutorialSetsItsFlagWaitsForTheResourceSavesTheCheckpointAndResumesThereOnRestart()
		{
			for (var session = 0; session < 2; session++)
			{
				StartGame(session == 0 ? null : model);
				var block = AddTutorial("Tut01");
				SetFlag(block, "FTUE_First");
				// The gold condition is the middle command: SetFlag is at index 0, the wait at 1
				// and the second SetFlag at 2.
				var wait = block.gameObject.AddComponent<AdcommCondition>();
				wait.Conditions = new FungusConditionModelWrapper
				{
					Value = new[] { new ConditionModel { ConditionType = ConditionModel.EConditionType.ResourceQuantity, Resource = "gold", Threshold = 10 } }
				};
				block.CommandList.Add(wait);
				SetFlag(block, "FTUE_Second");

				if (session == 0)
				{
					Frames(3);
					Assert.Equal(1, model.Flags["FTUE_First"]);
					Assert.True(wait.IsExecuting);
					model.Resources[gold].Value = 9;
					Frames(2);
					// At 9 gold the threshold of 10 is not met, so no checkpoint is saved and the
					// later command has not run.
					Assert.Equal(string.Empty, model.TutorialCheckpoint);
					Assert.False(model.Flags.ContainsKey("FTUE_Second"));

					model.Resources[gold].Value = 10;
					// Meeting the condition saves the checkpoint at once, before any frame:
					// tutorial, block and the index of the next command, 2.
					Assert.Equal("Tut01,Main,2", model.TutorialCheckpoint);
					Frames(1);
					Assert.Equal(1, model.Flags["FTUE_Second"]);
					// Both flags go back to 0 so the second session shows which commands run
					// again.
					model.Flags["FTUE_First"] = 0;
					model.Flags["FTUE_Second"] = 0;
				}
				else
				{
					// The restart resumes after the met condition: the commands before it don't run again.
					Frames(3);
					Assert.Equal(0, model.Flags["FTUE_First"]);
					Assert.Equal(1, model.Flags["FTUE_Second"]);
				}
			}
		}

		[Fact]
		public void StepsOnATargetNotYetRegisteredAreSkippedAndTheTutorialGoesOn()
		{
			StartGame(null);
			var block = AddTutorial("Tut01");
			var setActive = block.gameObject.AddComponent<AdcommSetActive>();
			setActive.Object = "Btn_Missing";
			block.CommandList.Add(setActive);
			var setInteractable = block.gameObject.AddComponent<AdcommSetButtonInteractable>();
			setInteractable.Object = "Btn_Missing";
			block.CommandList.Add(setInteractable);
			SetFlag(block, "FTUE_First");
			// Both commands aim at an object that is never created, and five frames give the block
			// time to pass them and set the flag.
			Frames(5);
			Assert.Equal(1, model.Flags["FTUE_First"]);
		}

		[Fact]
		public void CompletedTutorialIsNotStartedAgain()
		{
			StartGame(null);
			var block = AddTutorial("Tut01");
			SetFlag(block, "FTUE_First");
			// Calling OnComplete on the tutorial's object ends the tutorial from inside its own
			// block.
			var complete = block.gameObject.AddComponent<CallMethod>();
			complete.targetObject = block.gameObject;
			complete.methodName = "OnComplete";
			block.CommandList.Add(complete);
			Frames(3);
			Assert.Equal(1, model.Flags["FTUE_First"]);
			Assert.Contains("Tut01", model.CompletedTutorials);
			Assert.Null(Object.FindObjectOfType<FTUEController>().RunningTutorial.Value);

			model.Flags["FTUE_First"] = 0;
			// Restarts with the same model, whose completed list still names Tut01.
			StartGame(model);
			block = AddTutorial("Tut01");
			SetFlag(block, "FTUE_First");
			Frames(3);
			Assert.Equal(0, model.Flags["FTUE_First"]);
			// The completed tutorial's object is switched off, and its flag command never runs.
			Assert.False(block.gameObject.activeSelf);
		}
	}
}
