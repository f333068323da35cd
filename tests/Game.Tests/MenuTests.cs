// The splash screen, the main menu and its first-run name prompt, through the scenes the start registers.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Each test loads a scene with Engine.LoadScene and drives it through Run's scripted waits,
	/// key presses and typing, then checks the loaded scene, PlayerPrefs, the saved profile and
	/// which NGUI object has focus.
	/// </summary>
	public class MenuTests : GameRun
	{
		[Fact]
		public void FirstRunAsksForANameAndSavesTheProfile()
		{
			// SeenSplash is not set yet, so the splash plays in full; the 5 s wait lets it hand
			// over to MainMenu and set SeenSplash to 1.
			Engine.LoadScene(0);
			Run("wait 5");
			Assert.Equal("MainMenu", Application.loadedLevelName);
			Assert.Equal(1, PlayerPrefs.GetInt("SeenSplash"));
			Assert.Equal("NameInput", UICamera.selectedObject.name);
			// Two Returns after the name take the prompt to its end: the asserts below expect the
			// name stored, needsUserName cleared, profiles.dat written and focus on Play.
			Run("type Alice", "press Return", "press Return", "wait 0.5");
			Assert.True(Profile.profiles[0].name == "Alice");
			Assert.False(Profile.needsUserName);
			Assert.True(File.Exists("profiles/profiles.dat"));
			Assert.Equal("Play", UICamera.selectedObject.name);
		}

		[Fact]
		public void CreditsOpenFromTheMainMenuScrollUpAndCloseWithEscape()
		{
			Engine.LoadScene(1);
			// The name prompt comes up here too and has to be passed before the arrows move
			// through the menu.
			Run("wait 0.5", "type Alice", "press Return", "press Return", "wait 0.5");
			// Five steps down from Play reach the Credits button, reported as "name: label text".
			for (int i = 0; i < 5; i++) Run("press DownArrow");
			Assert.Equal("Credits: CREDITS", NGUIScreen.SelectedButton());

			Run("press Return", "wait 1");
			CreditsScroll scroll = Find<CreditsScroll>();
			// The first seven visible labels are skipped, so the "CREDITS" found must be among the
			// labels listed after them.
			Assert.Contains("CREDITS", NGUIScreen.VisibleLabels().Skip(7));
			float y = scroll.transform.localPosition.y;
			Run("wait 5");
			// A rise of more than 100 units over 5 s shows the panel scrolling up.
			Assert.True(scroll.transform.localPosition.y > y + 100f);

			Run("press Escape", "wait 0.5");
			Assert.False(scroll.gameObject.activeInHierarchy);
			Assert.Equal("Credits: CREDITS", NGUIScreen.SelectedButton());
		}

		[Fact]
		public void SplashIsSkippedByAnyKeyOnceSeen()
		{
			// With SeenSplash already 1, a single Space right after loading is enough to reach
			// MainMenu, with no wait.
			PlayerPrefs.SetInt("SeenSplash", 1);
			Engine.LoadScene(0);
			Run("press Space");
			Assert.Equal("MainMenu", Application.loadedLevelName);
		}

		[Fact]
		public void FirstPromptOfASceneShowsTheButtonTextItIsGiven()
		{
			Engine.LoadScene(1);
			Run("wait 0.5");
			// ShowInfo gets only the message; its Yes button shows "OK".
			ConfirmPrompt.ShowInfo("Note");
			Run("wait 0.5");
			Assert.Equal("Yes: OK", NGUIScreen.SelectedButton());
		}

		[Fact]
		public void CountdownPromptCountsRealSecondsWhilePaused()
		{
			Engine.LoadScene(1);
			Run("wait 0.5");
			bool declined = false;
			// A timeScale of 0 freezes scaled time, yet the 2 s countdown ends between 1 and 2.2
			// real seconds, and on ending it calls the second callback, not the first.
			Time.timeScale = 0f;
			ConfirmPrompt.ShowCountdownPrompt("Wait", 2f, () => { }, () => declined = true);
			Run("wait 1");
			Assert.False(declined);
			Run("wait 1.2");
			Assert.True(declined);
		}
	}
}
