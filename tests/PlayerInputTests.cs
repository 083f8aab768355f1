/*
 * Plays scripted input lines (tap, wait, hold) through GameRun on a started Game scene, then
 * checks the UI and the model they changed; Dispose ends the run on the test's own folder.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The player's taps and holds, as the host carries out its input lines, on the Game scene the host builds.</summary>
	public class PlayerInputTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-input-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameRun.End(dataPath);
		}

		/// <summary>
		/// Finds a UI object by its hierarchy path and returns its ExtensionsToggle, whose isOn
		/// shows which research tab is selected.
		/// </summary>
		static ExtensionsToggle Toggle(string path) { return Host.PlayerInput.Find(path).GetComponent<ExtensionsToggle>(); }

		[Fact]
		public void ATapSwitchesTheResearchTabAndAHeldBuyButtonBuysSeveral()
		{
			GameRun.Start(dataPath);
			GameRun.Play("tap Menu/Btn_Research", "wait 1", "tap Research(Clone)/Tabs/Tgl_Land", "wait 1");
			Assert.True(Toggle("Research(Clone)/Tabs/Tgl_Land").isOn);
			Assert.False(Toggle("Research(Clone)/Tabs/Tgl_Potato").isOn);

			var model = GameRun.Resolve<GameModel>();
			// Enough potatoes and comrades are set first so cost does not stop the one-second hold
			// on Buy, which must buy at least three farmers.
			model.Resources[Resources.Get("Potato")].Value = 1000;
			model.Resources[Resources.Get("Comrade")].Value = 100;
			var farmers = model.GeneratorMap[Resources.Get("Farmer")].QtyOwned;
			var before = farmers.Value;
			GameRun.Play("tap Research(Clone)/Btn_Close", "wait 1", "hold PrimaryGenerator/Go_Unlocked/Btn_Buy 1");
			Assert.True(farmers.Value >= before + 3, "bought " + (farmers.Value - before));
		}
	}
}
