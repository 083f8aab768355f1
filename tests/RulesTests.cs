using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The game's rules on medal conditions, ranks, segments and badges, played on the shipped data or on balance data changed for the case.</summary>
	public class RulesTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-rules-" + Guid.NewGuid().ToString("N"));

		public void Dispose() { GameRun.End(dataPath); }

		static GameModel Model { get { return GameRun.Resolve<GameModel>(); } }
		static UniRx.ReactiveProperty<double> Resource(string id) { return Model.Resources[Resources.Get(id)]; }
		static MedalModel Medal(string id) { return Model.Medals.Find(m => m.Id == id); }
		static GameObject Find(string path) { return Host.PlayerInput.Find(path); }

		[Fact]
		public void MedalsForTheBigButtonsLevelAndCompletionsUnlockOnceReachedAndShowTheCompletionsDone()
		{
			// Potato Pioneer asks for 4 of the potato field's completions, Commune Founder for its level 1.
			GameRun.ServeData(dataPath, "\"ResourceQuantity\", \"Resource\": \"Potato\", \"Threshold\": 100", "\"GeneratorComplete\", \"Resource\": \"Potato\", \"Threshold\": 4",
				"\"ResourceQuantity\", \"Resource\": \"Commune\", \"Threshold\": 1", "\"GeneratorUpgradeLevel\", \"Resource\": \"Potato\", \"Threshold\": 1");
			GameRun.Start(dataPath);
			GameRun.Play("wait 1", "tap Menu/Btn_Medals", "wait 1", "tap ManualGenerator/Btn_Activate", "wait 1");
			var progress = Find("Medals(Clone)/List/Content/Potato Pioneer/Go_Progress/Img_Progress").GetComponent<UnityEngine.UI.Image>();
			Assert.Equal(0.25f, progress.fillAmount);
			Assert.Equal(AwardState.Locked, Medal("ME002").State);

			GameRun.Play("tap ManualGenerator/Btn_Activate", "wait 1", "tap ManualGenerator/Btn_Activate", "wait 1", "tap ManualGenerator/Btn_Activate", "wait 1");
			Assert.Equal(1f, progress.fillAmount);
			Assert.Equal(AwardState.Unlocked, Medal("ME001").State);
			GameRun.Play("tap Medals(Clone)/Btn_Close", "wait 1", "hold ManualGenerator/Btn_Activate 25");
			Assert.Equal(AwardState.Unlocked, Medal("ME002").State);
		}

		[Fact]
		public void ThePrestigeToTheHighestRankShowsItAsTheTop()
		{
			GameRun.Start(dataPath);
			Resource("Potato").Value = 100;
			Resource("Commune").Value = 1;
			Resource("Land").Value = 100;
			Resource("Farmer").Value = 10;
			GameRun.Play("wait 1", "tap Menu/Btn_Unlocks", "wait 1", "tap Potato/Content/Potato Farmer/Btn_Claim", "wait 1", "tap Unlocks(Clone)/Btn_Close");
			// The three medals, claimed on both tabs, take rank 1 straight to rank 3, the highest.
			GameRun.Play("wait 1", "tap Menu/Btn_Medals", "wait 1", "tap Medals(Clone)/List/Btn_ClaimAll", "wait 1", "tap ScienceCelebrationModal(Clone)/Btn_Click",
				"tap Medals(Clone)/Tabs/Tgl_Land", "wait 1", "tap Medals(Clone)/List/Btn_ClaimAll", "wait 1", "tap ScienceCelebrationModal(Clone)/Btn_Click",
				"tap Menu/Btn_Prestige", "wait 1", "tap PrestigeView/Btn_PrestigeButton", "wait 1", "tap PrestigeConfirmModal(Clone)/Go_ButtonPrestige/Btn_PrestigeButton", "wait 3",
				"tap RankUpCelebrationModal(Clone)/Btn_Click", "wait 1", "tap ScienceCelebrationModal(Clone)/Btn_Click", "wait 1", "tap Menu/Btn_Prestige", "wait 1");
			Assert.Equal(3, Model.PrestigeTier.Value);
			Assert.True(Find("CareerView/Go_Max").activeSelf);
			// No rank is left to prestige to: the window offers the travel back.
			Assert.False(GameRun.Resolve<PrestigeService>().PrestigeReady.Value);
			// The reset locked the claimed unlock again, which leaves none to claim.
			Assert.False(Find("Menu/Btn_Unlocks").transform.Find("Badge").gameObject.activeSelf);
		}

		[Fact]
		public void ASegmentForASpendUnderADayAgoHoldsRightAfterTheLastSpend()
		{
			// The party segment holds within a day of the last spend, which the start records.
			GameRun.ServeData(dataPath, "\"Type\": \"Rank\", \"Operator\": \">=\", \"Value\": 2", "\"Type\": \"DaysSinceLastSpend\", \"Operator\": \"<\", \"Value\": 1");
			GameRun.Start(dataPath);
			Assert.Equal("party", GameRun.Resolve<SegmentService>().CurrentSegment.Value);
		}

		[Fact]
		public void TheMedalsAndUnlocksBadgesStayWhileOneOfTwoIsUnclaimed()
		{
			GameRun.Start(dataPath);
			Resource("Potato").Value = 100;
			Resource("Commune").Value = 5;
			Resource("Farmer").Value = 10;
			GameRun.Play("wait 1", "tap Menu/Btn_Medals", "wait 1", "tap Medals(Clone)/List/Content/Potato Pioneer/Btn_Claim", "wait 1",
				"tap ScienceCelebrationModal(Clone)/Btn_Click", "wait 1");
			Assert.True(Find("Menu/Btn_Medals/Badge").activeSelf);

			GameRun.Play("tap Menu/Btn_Unlocks", "wait 1", "tap Potato/Content/Potato Farmer/Btn_Claim", "wait 1");
			Assert.True(Find("Menu/Btn_Unlocks/Badge").activeSelf);
		}
	}
}
