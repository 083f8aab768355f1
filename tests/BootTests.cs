/*
 * Starts the engine at the boot scene, index 0, with a bare scene at index 1, and steps frames to
 * check the boot screen: the first logo on white, no scene change before a quarter second, then
 * the switch to index 1, which destroys the boot root.
 */
using System.IO;
using AdComm.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdComm.Tests
{
	public class BootTests
	{
		[Fact]
		public void BootShowsLogo1OnWhiteAndLoadsIndex1AtQuarterSecond()
		{
			EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "adcomm-boot-test"));
			Scenes.Register();
			EngineLoop.RegisterScene(1, "Loading", () => new GameObject("loaded"));
			EngineLoop.Start(0);
			var boot = Object.FindObjectOfType<SceneRootBoot>();

			EngineLoop.Frame(0.1f);
			Assert.True(boot.Img_Logo1.gameObject.activeSelf);
			Assert.False(boot.Img_Logo2.gameObject.activeSelf);
			Assert.Equal(Color.white, boot.Img_Background.color);

			// The small margin keeps float sums of 0.05 steps from ending the loop a frame late.
			while (Time.time < 0.25f - 1e-4f)
			{
				Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
				EngineLoop.Frame(0.05f);
			}
			EngineLoop.Frame(0.05f);
			EngineLoop.Frame(0.05f);
			Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
			Assert.True(boot == null);
		}
	}
}
