using System;
using System.IO;
using System.Linq;
using PlayFab.Internal;
using UniRx;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>Jobs that a fault stopped in runs from a fresh start, through the game as the host runs it.</summary>
	public class MendsTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-mends-" + Guid.NewGuid().ToString("N"));
		readonly string serverContent = PlayFabServer.ContentPath;
		readonly string resourcesPath = EngineLoop.ResourcesPath;

		public void Dispose()
		{
			PlayFabServer.ContentPath = serverContent;
			EngineLoop.ResourcesPath = resourcesPath;
			GameRun.End(dataPath);
		}

		static T Shown<T>() where T : Component
		{
			var found = UnityEngine.Object.FindObjectOfType<T>();
			return found != null && found.gameObject.activeInHierarchy ? found : null;
		}

		static string Text(string path) { return Host.PlayerInput.Find(path).GetComponent<TMPro.TextMeshProUGUI>().text; }

		[Fact]
		public void ResearchingTheLastItemOfATabPublishesExperimentResearched()
		{
			GameRun.Start(dataPath);
			GameRun.Resolve<GameModel>().Resources[Resources.Get("Scientist")].Value = 100;
			ExperimentModel researched = null;
			MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>().Subscribe(e => researched = e.Experiment);
			GameRun.Play("tap Menu/Btn_Research", "wait 1", "tap Fertiliser/Btn_Purchase", "wait 1");
			Assert.Equal("EX001", researched.Id);
			Assert.True(researched.Active.Value);
		}

		[Fact]
		public void WelcomeBackShowsAfterTheCelebrationOfAnIndustryUnlockedWhileAway()
		{
			GameRun.Start(dataPath);
			// Saved at quit as an hour ago: the next start catches up an hour, which unlocks Land Labour.
			var model = GameRun.Resolve<GameModel>();
			model.LoadTime = model.LoadTime.AddHours(-1);
			GameRun.Quit();
			GameRun.Start(dataPath);
			Assert.NotNull(Shown<IndustryCelebrationModal>());
			Assert.Null(Shown<WelcomeBackModal>());
			GameRun.Play("wait 1", "tap IndustryCelebrationModal(Clone)/Btn_Click", "wait 1");
			Assert.Null(Shown<IndustryCelebrationModal>());
			Assert.NotNull(Shown<WelcomeBackModal>());
		}

		[Fact]
		public void NoConnectionRetryShowsThePopupAgainWhileOfflineAndSignsInOnceOnline()
		{
			GameRun.Launch(dataPath);
			Application.internetReachability = NetworkReachability.NotReachable;
			GameRun.RunUntil(() => Shown<PopupModal>() != null);
			GameRun.Play("tap PopupModal(Clone)/Btn_Action", "wait 1");
			Assert.NotNull(Shown<PopupModal>());

			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			GameRun.Play("tap PopupModal(Clone)/Btn_Action");
			GameRun.RunUntil(GameRun.Started);
		}

		[Fact]
		public void NewsBadgeCountsTheServersNewsOnceTheyArrive()
		{
			var content = Path.Combine(dataPath, "server");
			Directory.CreateDirectory(content);
			foreach (var file in Directory.GetFiles(serverContent)) File.Copy(file, Path.Combine(content, Path.GetFileName(file)));
			File.WriteAllText(Path.Combine(content, "TitleNews.json"), "[" + string.Join(",", new[] { 7, 8, 9 }
				.Select(i => "{\"NewsId\": \"" + i + "\", \"Title\": \"News\", \"Timestamp\": \"201" + i + "-01-01T00:00:00Z\"}").ToArray()) + "]");
			PlayFabServer.ContentPath = content;
			GameRun.Start(dataPath);
			GameRun.Play("wait 1");
			Assert.Equal("3", Text("Menu/Btn_News/Badge/Txt_Badge"));
		}

		[Fact]
		public void StoreItemTriggeredByAnExpiredBundleDoesNotStopTheStart()
		{
			GameRun.ServeData(dataPath, "\"Triggers\": [], \"TriggerDelay\": 0, \"Segments\": null",
				"\"Triggers\": [{\"Type\": \"BundleExpired\", \"Operator\": \"==\", \"Value\": \"science_small\"}], \"TriggerDelay\": 0, \"Segments\": null");
			GameRun.Start(dataPath);
			var gold = GameRun.Resolve<StoreItemService>().Catalog.First(i => i.ItemId.EndsWith(".gold_small"));
			Assert.False(gold.IsActive.Value);
		}

		[Fact]
		public void CapsuleWindowClosesAfterACapsuleIsOpened()
		{
			// A crate drop, granted once the first session has revoked the old inventory.
			GameRun.Start(dataPath);
			GameRun.Play("wait 1");
			GameRun.Resolve<Adic.ICommandDispatcher>().Dispatch<Command.GrantCapsuleCommand>("drop.Capsule");
			GameRun.Play("wait 1", "tap Menu/Btn_Capsules", "wait 1");
			Assert.Equal("Open Capsule", Text("Capsules Mobile(Clone)/Btn_Open/Txt_Open"));
			GameRun.Play("tap Capsules Mobile(Clone)/Btn_Open", "wait 1");
			Assert.Equal("No capsules ready", Text("Capsules Mobile(Clone)/Btn_Open/Txt_Open"));
			GameRun.Play("tap Capsules Mobile(Clone)/Btn_Close", "wait 1");
			Assert.Null(Shown<CapsuleInventoryView>());
		}
	}
}
