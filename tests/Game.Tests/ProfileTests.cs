// Profiles and controls from the lobby: the profile editor, the key bindings, a pad's controller preset and a bot's
// player options, through the scenes the start registers, driven by keys and pads as a player drives them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ProfileTests : GameRun
	{
		/// <summary>First run: the main menu asks for a name, then Play opens the lobby.</summary>
		private void OpenLobby()
		{
			Engine.LoadScene(1);
			Run("wait 0.5", "type Alice", "press Return", "press Return", "wait 0.5", "press Return", "wait 1.5");
			Assert.Equal("Lobby", Application.loadedLevelName);
		}

		/// <summary>The profile of that name as profiles/profiles.dat holds it (the game keeps its own list).</summary>
		private static Profile Saved(string name)
		{
			List<Profile> live = Profile.profiles;
			Profile.profiles = null;
			Profile.LoadProfiles();
			Profile saved = Profile.profiles.FirstOrDefault(p => p.name == name);
			Profile.profiles = live;
			return saved;
		}

		/// <summary>The keyboard player joins with the saved profile and opens the editor with the slot's "Edit keys".</summary>
		private void JoinAndEditKeyboardProfile()
		{
			Run("press Space", "press Space", "wait 0.5", "press LeftArrow", "press RightArrow", "press Return", "wait 0.5");
			Assert.Equal(LobbyController.SubMenu.ProfileOptions, LobbyController.Instance.CurrentSubMenu);
			Assert.False(CustomiseProfile.Creation);
		}

		[Fact]
		public void NewProfileFromTheSlotsProfileListIsSavedAndTakesTheSlot()
		{
			OpenLobby();
			// Space shows the profiles on the saved one; Up → "CREATE A PROFILE"; Return opens the editor on the name.
			Run("press Space", "press UpArrow", "press Return", "wait 0.5");
			Assert.True(CustomiseProfile.Creation);
			Assert.Equal(CustomiseProfile.Instance.profileName.gameObject, UICamera.selectedObject);

			// The name, then the ragdoll row: Right → the first ragdoll; down past the rows and the key bindings to Confirm.
			Run("type Bob", "press Return", "press RightArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.False(CustomiseProfile.Instance.gameObject.activeSelf);
			LobbyCharacter slot = LobbyCharacter.characters[0];
			Assert.True(slot.Ready && slot.keyboardPlayer);
			Assert.Equal("Bob", slot.profile.name);

			Profile bob = Saved("Bob");
			Assert.NotNull(bob);
			Assert.Equal(0, bob.ragdoll);
			Assert.NotNull(Saved("Alice"));
		}

		[Fact]
		public void NewProfileWithATakenNameIsRefusedAndCancellingFreesTheSlot()
		{
			OpenLobby();
			Run("press Space", "press UpArrow", "press Return", "wait 0.5", "type alice", "press Return");
			Assert.Equal("A profile already has this name.", CustomiseProfile.Instance.nameWarningLabel.label.text);

			// Confirm keeps the editor open and saves nothing; Escape cancels and leaves the slot.
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.2");
			Assert.True(CustomiseProfile.Instance.gameObject.activeSelf);
			Assert.Single(Profile.profiles, p => string.Equals(p.name, "alice", System.StringComparison.OrdinalIgnoreCase));
			Run("press Escape", "wait 0.5");
			Assert.False(CustomiseProfile.Instance.gameObject.activeSelf);
			Assert.True(LobbyCharacter.characters[0].Closed);
			Assert.Equal(LobbyController.SubMenu.None, LobbyController.Instance.CurrentSubMenu);
		}

		[Fact]
		public void EditedProfileIsRenamedAndDeletingItFreesTheSlot()
		{
			OpenLobby();
			Profile.profiles.Add(new Profile { name = "Bob" });
			Profile.SaveProfiles();
			// The profiles: create, Alice (where the list opens), two guests, Bob.
			Run("press Space", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.Equal("Bob", LobbyCharacter.characters[0].profile.name);
			JoinAndEditKeyboardProfile();

			// Up from the first row → the name: three Backspaces, "Rob", Return; down to Confirm.
			Run("press UpArrow", "press Backspace", "press Backspace", "press Backspace", "type Rob", "press Return");
			for (int i = 0; i < 5; i++) Run("press DownArrow");
			Run("press Return", "wait 0.5");
			Assert.Equal("Rob", LobbyCharacter.characters[0].profile.name);
			Assert.NotNull(Saved("Rob"));

			// Again: Delete is left of Confirm; the prompt selects No, Left → Yes.
			Run("press LeftArrow", "press RightArrow", "press Return", "wait 0.5");
			for (int i = 0; i < 5; i++) Run("press DownArrow");
			Run("press LeftArrow", "press Return", "wait 0.5", "press LeftArrow", "press Return", "wait 0.5");
			Assert.False(CustomiseProfile.Instance.gameObject.activeSelf);
			Assert.True(LobbyCharacter.characters[0].Closed);
			Assert.Null(Saved("Rob"));
			Assert.DoesNotContain(Log, l => l.Contains("Exception"));
		}

		[Fact]
		public void AFreeWeaponSkinPickedInTheEditorIsSavedAndHeldInTheMatch()
		{
			OpenLobby();
			JoinAndEditKeyboardProfile();
			// Weapon skins, two below the ragdoll: the blunderbuss's free skin is offered; the unowned pack's are not.
			Run("press DownArrow", "press DownArrow", "press Return", "wait 0.5", "press RightArrow");
			Assert.Contains("Golden", NGUIScreen.VisibleLabels());
			Assert.DoesNotContain("Candelabra skin", NGUIScreen.VisibleLabels());
			// Confirm (below the key bindings) keeps the skin; Confirm again saves the profile.
			Run("press DownArrow", "press DownArrow", "press Return", "wait 0.5", "press Return", "wait 0.5");
			Assert.Equal(1, Saved("Alice").weaponReplacements[(int)Weapon.Index.Blunderbuss]);

			Player[] players = StartMatch("Museum", LobbyController.GameModes[0], false, null, "Alice", "Bob");
			Run("wait 0.1");
			Assert.True(players[0].Weapon.Animator.useGoldenLight);
			Assert.False(players[1].Weapon.Animator.useGoldenLight);
			Assert.Contains(Log, l => l.Contains("DLC 'Holiday pack' not installed"));
		}

		[Fact]
		public void ReboundJumpKeyIsSavedAndPressesActionOne()
		{
			OpenLobby();
			JoinAndEditKeyboardProfile();
			// The editor's key bindings (below the four rows) → the window on its preset; Jump is the fifth binding.
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.True(KeyBindingMenu.Instance.gameObject.activeSelf);
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return");
			Assert.Equal("...", KeyBindingMenu.Instance.jumpBinding.label.text);
			Run("press J");
			Assert.Equal("J", KeyBindingMenu.Instance.jumpBinding.label.text);
			// Save, nine below: the menu closes back to the editor.
			for (int i = 0; i < 9; i++) Run("press DownArrow");
			Run("press Return", "wait 0.5");
			Assert.False(KeyBindingMenu.Instance.gameObject.activeSelf);
			Assert.Equal(CustomiseProfile.Instance.KeyConfigButton, UICamera.selectedObject);

			Assert.Equal((int)KeyCode.J, PlayerPrefs.GetInt("JumpBinding", 0));
			InputDevice keyboard = InputManager.Devices.First(d => d is UnityInputDevice u && u.Profile is KeyboardProfile);
			Run("hold J", "wait 0.05");
			Assert.True(keyboard.Action1.IsPressed);
			Run("release J", "hold Space", "wait 0.05");
			Assert.False(keyboard.Action1.IsPressed);
			Run("release Space");
		}

		[Fact]
		public void PadsControllerPresetIsKeptInItsProfile()
		{
			OpenLobby();
			// The pad joins with the saved profile and opens its editor with Start.
			Run("pad 1 press Action1", "wait 0.2", "pad 1 press Action1", "wait 0.5", "pad 1 press Start", "wait 0.5");
			LobbyCharacter pad = LobbyCharacter.characters[0];
			Assert.False(pad.keyboardPlayer);
			Assert.Equal(LobbyController.SubMenu.ProfileOptions, LobbyController.Instance.CurrentSubMenu);

			// Ragdoll, weapon, skins, look inversion, sensitivity, then the presets: Right → left-handed; B keeps and saves it.
			Run("pad 1 press DPadDown", "pad 1 press DPadDown", "pad 1 press DPadDown", "pad 1 press DPadDown", "pad 1 press DPadDown", "pad 1 press Action1", "wait 0.5");
			Assert.Equal(LobbyController.SubMenu.ControlCustomisation, LobbyController.Instance.CurrentSubMenu);
			Run("pad 1 press DPadRight", "pad 1 press Action2", "wait 0.5");
			Assert.False(ControlPresetMenu.Instance.gameObject.activeSelf);
			Assert.Equal(LobbyController.SubMenu.ProfileOptions, LobbyController.Instance.CurrentSubMenu);
			Assert.Equal(Profile.ControllerPreset.LeftieFlip, pad.profile.controllerPreset);
			Assert.Equal(Profile.ControllerPreset.LeftieFlip, Saved("Alice").controllerPreset);
		}

		[Fact]
		public void AnUnrecognisedPadSetUpInTheLobbyJoinsWithItsSavedMappingAtTheNextStart()
		{
			// The set-up needs XInput off, which the game takes at its start.
			ConventionModeOptions.UseXInput = false;
			try
			{
				Run("pad 1 unknown");
				OpenLobby();
				Assert.Contains("Stand-in Unknown Gamepad", NGUIScreen.VisibleLabels());

				// A second's hold starts the set-up; then each button held in turn, and each stick swept along its axes.
				Run("pad 1 hold Action1", "wait 1.2", "pad 1 release Action1");
				Assert.Contains("Hold (A)", NGUIScreen.VisibleLabels());
				foreach (string control in new[] { "Action1", "Action2", "Action3", "Action4", "LeftBumper", "RightBumper", "Start", "Back", "RightTrigger" })
				{
					Run("pad 1 hold " + control, "wait 0.6", "pad 1 release " + control);
				}
				Run("wait 0.5");
				foreach (string stick in new[] { "LEFT", "RIGHT" })
				{
					Run($"pad 1 stick {stick} -1 0", $"pad 1 stick {stick} 1 0", $"pad 1 stick {stick} 0 0", "wait 0.6");
					Run($"pad 1 stick {stick} 0 -1", $"pad 1 stick {stick} 0 1", $"pad 1 stick {stick} 0 0", "wait 0.6");
				}
				// Leaving the lobby keeps the mapping.
				Run("press Escape", "press Return", "wait 2");
				Assert.Equal("MainMenu", Application.loadedLevelName);
				Assert.Equal("Stand-in Unknown Gamepad|b0b1b2b3b4b5b7b6a2a0a1a3a4", File.ReadAllText("CustomControls.txt").Trim());

				// The next start: the pad, unrecognised again, joins the lobby with (A) and shoots with its trigger.
				Restart();
				Run("pad 1 unknown");
				Engine.LoadScene(1);
				Run("wait 0.5", "press Return", "wait 1.5", "pad 1 press Action1", "wait 0.2", "pad 1 press Action1", "wait 0.5");
				LobbyCharacter pad = LobbyCharacter.characters[0];
				Assert.True(pad.Ready && !pad.keyboardPlayer);
				Run("pad 1 hold RightTrigger", "wait 0.1");
				Assert.True(pad.Controller.RightTrigger.IsPressed);
			}
			finally
			{
				ConventionModeOptions.UseXInput = true;
			}
		}

		[Fact]
		public void AnOlderProfileFileKeepsTheFurtherCopyOfATwiceSavedProfile()
		{
			// A file of version 10, whose loading weeds out copies of a name: Alice at level 3, progress 2, then 7.
			var data = new List<byte> { (byte)'v' };
			data.AddRange(System.BitConverter.GetBytes((short)10));
			data.AddRange(System.BitConverter.GetBytes((short)10));
			Profile.SaveProfile(new Profile { name = "Alice", level = 3, levelProgress = 2 }, data);
			Profile.SaveProfile(new Profile { name = "Alice", level = 3, levelProgress = 7 }, data);
			System.IO.Directory.CreateDirectory("profiles");
			File.WriteAllBytes("profiles/profiles.dat", data.ToArray());

			Engine.LoadScene(1);
			Run("wait 0.5");
			Assert.False(Profile.needsUserName);
			Assert.Equal(7, Assert.Single(Profile.profiles, p => p.name == "Alice").levelProgress);
		}

		[Fact]
		public void BotsNameAndDifficultyFromItsSlotsOptions()
		{
			OpenLobby();
			RoomSetting.SetProperty(RoomSetting.Setting.BotCount, -1);
			Run("press Space", "press Space", "wait 0.5");
			LobbyCharacter bot = LobbyCharacter.characters[1];
			Assert.True(bot.isBot);

			// Left from the menu → the first slot, Down → the bot's; Return opens its options on the difficulty.
			Run("press LeftArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.True(PlayerOptions.Instance.gameObject.activeSelf);
			Assert.Equal(bot, PlayerOptions.Instance.lobbyCharacter);
			Run("press RightArrow", "press UpArrow");
			for (int i = 0; i < bot.Name.Length; i++) Run("press Backspace");
			Run("type Robo", "press Return", "press DownArrow", "press Return", "wait 0.5");
			Assert.False(PlayerOptions.Instance.gameObject.activeSelf);
			Assert.Equal("Robo", bot.profile.name);
			Assert.Equal(AIDifficulty.Medium, bot.botDifficultyOverride);
			Assert.Equal(LobbyController.SubMenu.None, LobbyController.Instance.CurrentSubMenu);
		}
	}
}
