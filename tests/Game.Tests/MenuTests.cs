// The splash screen, the main menu and its first-run name prompt, through the scenes the start registers.
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MenuTests : GameRun
	{
		[Fact]
		public void FirstRunAsksForANameAndSavesTheProfile()
		{
			Engine.LoadScene(0);
			Run("wait 5");
			Assert.Equal("MainMenu", Application.loadedLevelName);
			Assert.Equal(1, PlayerPrefs.GetInt("SeenSplash"));
			Assert.Equal("NameInput", UICamera.selectedObject.name);
			Run("type Alice", "press Return", "press Return", "wait 0.5");
			Assert.True(Profile.profiles[0].name == "Alice");
			Assert.False(Profile.needsUserName);
			Assert.True(File.Exists("profiles/profiles.dat"));
			Assert.Equal("Play", UICamera.selectedObject.name);
		}

		[Fact]
		public void SplashIsSkippedByAnyKeyOnceSeen()
		{
			PlayerPrefs.SetInt("SeenSplash", 1);
			Engine.LoadScene(0);
			Run("press Space");
			Assert.Equal("MainMenu", Application.loadedLevelName);
		}

		[Fact]
		public void CountdownPromptCountsRealSecondsWhilePaused()
		{
			Engine.LoadScene(1);
			Run("wait 0.5");
			bool declined = false;
			Time.timeScale = 0f;
			ConfirmPrompt.ShowCountdownPrompt("Wait", 2f, () => { }, () => declined = true);
			Run("wait 1");
			Assert.False(declined);
			Run("wait 1.2");
			Assert.True(declined);
		}
	}
}
