using System;
using System.IO;
using System.Linq;
using Adic;
using AdComm.Command;
using Platforms;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>Crates from the game server and the Kongregate sign-in, through the Game scene the host builds and the player's input lines.</summary>
	public class StandInsTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-standins-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameRun.End(dataPath);
		}

		static int Crates() { return DataService.Instance.ExternalData.Inventory.Count(i => i.ItemClass == "Crate"); }

		/// <summary>Starts the game and has the server grant a crate (LimitedCrateHandlerV4, op "add"), as a crate reward does.</summary>
		void StartWithACrate()
		{
			GameRun.Start(dataPath);
			GameRun.Resolve<ICommandDispatcher>().Dispatch<GrantCapsuleCommand>("drop.Capsule");
			GameRun.RunUntil(() => Crates() == 1);
		}

		static string PopupHeader()
		{
			var popup = UnityEngine.Object.FindObjectOfType<PopupModal>();
			return popup == null ? null : popup.Txt_Header.text;
		}

		[Fact]
		public void OpeningACrateTheServerNoLongerHoldsShowsThePopup()
		{
			StartWithACrate();
			var revoked = false;
			GameRun.Resolve<PlayFabWrapper>().ExecuteCloudScript("RevokeInventory", _ => revoked = true);
			GameRun.RunUntil(() => revoked);

			GameRun.Play("tap Menu/Btn_Capsules", "wait 1", "tap Btn_Open", "wait 1");
			Assert.Equal("Oh no!", PopupHeader());
		}

		[Fact]
		public void ACrateGrantedByTheServerIsStillThereAfterTheNextStartAndOpens()
		{
			StartWithACrate();
			GameRun.Quit();

			GameRun.Start(dataPath);
			GameRun.Play("wait 2", "tap Menu/Btn_Capsules", "wait 1", "tap Btn_Open", "wait 1");
			Assert.Null(PopupHeader());
			Assert.Equal(0, Crates());
			Assert.StartsWith("+", Host.PlayerInput.Find("Txt_Reward").GetComponent<TMPro.TextMeshProUGUI>().text);
		}

		static double Science() { return GameRun.Resolve<GameModel>().Resources[Resources.GetByCurrency("SC")].Value; }

		[Fact]
		public void SigningInToKongregateGivesTheBonusOnce()
		{
			GameRun.Start(dataPath);
			var science = Science();
			GameRun.Play("wait 1", "tap Btn_Kongregate", "wait 1", "tap KongregateModal(Clone)/Btn_SignIn", "wait 1");
			Assert.Equal(science + 100, Science());

			// Signed in, the button opens the window, and a restart finds the player signed in: nothing more.
			GameRun.Play("tap Btn_Kongregate", "wait 1");
			GameRun.Quit();
			GameRun.Start(dataPath);
			science = Science();
			Assert.True(science >= 100);
			GameRun.Play("wait 1");
			Assert.Equal(science, Science());
		}
	}
}
