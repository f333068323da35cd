// The lobby: joining a slot, bots, starting a match on the chosen map, and an online room's listing, through the
// scenes the start registers (from the main menu, as a player gets there).
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LobbyTests : GameRun
	{
		/// <summary>First run: the main menu asks for a name, then Play (or the online lobby) opens the lobby.</summary>
		private void OpenLobby(bool online = false)
		{
			Engine.LoadScene(1);
			Run("wait 0.5", "type Alice", "press Return", "press Return", "wait 0.5");
			if (online)
			{
				Find<MainMenuController>().PlayMultiplayer();
			}
			else
			{
				Run("press Return");
			}
			Run("wait 1.5");
			Assert.Equal("Lobby", Application.loadedLevelName);
		}

		[Fact]
		public void KeyboardPlayerJoinsAndBotsFillTheEmptySlots()
		{
			OpenLobby();
			Run("press Space", "press Return", "wait 0.5");
			LobbyCharacter alice = LobbyCharacter.characters[0];
			Assert.True(alice.Ready && alice.keyboardPlayer && !alice.isBot);
			Assert.Equal("Alice", alice.profile.name);
			Assert.True(LobbyCharacter.characters[1].Closed);

			// Bots button (three below the map button) → "Number of bots" → Left: fill slots → Escape closes.
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5", "press LeftArrow", "press Escape", "wait 0.5");
			Assert.Equal(-1, RoomSetting.GetProperty(RoomSetting.Setting.BotCount, 0));
			for (int i = 1; i < 4; i++)
			{
				Assert.True(LobbyCharacter.characters[i].Ready && LobbyCharacter.characters[i].isBot);
			}
			Assert.True(LobbyCharacter.characters[4].Closed);
			Assert.Equal("Play", LobbyController.Instance.startGame.GetComponentInChildren<UILabel>().text);
		}

		[Fact]
		public void ALobbyVisitIsSavedWhenTheGameQuitsInTheLobby()
		{
			OpenLobby();
			Run("quit");
			// The TutorialManager saves the visit count as it is destroyed after the quit message.
			PlayerPrefs.Load();
			Assert.Equal(1, PlayerPrefs.GetInt("Tutorial_TimesEnteredLobby"));
		}

		[Fact]
		public void AChatMessageTypedInTheLobbyShowsInItsListAndTheBoxClears()
		{
			OpenLobby();
			Run("press Space", "press Return", "wait 0.5");
			Run("press T", "wait 0.2", "type Hello", "press Return", "wait 0.2");
			LobbyChat chat = Find<LobbyChat>();
			Assert.Equal("", chat.Input.value);
			Assert.Contains("ALICE: Hello", NGUIScreen.VisibleLabels());
		}

		[Fact]
		public void StartCountsDownAndLoadsTheChosenMap()
		{
			OpenLobby();
			RoomSetting.SetProperty(RoomSetting.Setting.BotCount, -1);
			Run("press Space", "press Return", "wait 0.5");

			// The map list opens on the selected (first) map; Right → the second map.
			Run("press Return", "wait 0.5", "press RightArrow", "press Return", "wait 0.5");
			Assert.Equal("Garden", LobbyController.Instance.SelectedMap.sceneName);
			Assert.IsType<DeathMatch>(LobbyController.Instance.GameMode);

			Run("press UpArrow", "press Return");
			Assert.Equal("Starting in 3", LobbyController.Instance.countdownSprite.GetComponentInChildren<UILabel>().text);
			Run("wait 4.2");
			Assert.Equal("Garden", LoadingController.selectedMapName);
			Assert.Equal("Garden", Application.loadedLevelName);
			Assert.IsType<DeathMatch>(GameSystem.gameMode);
		}

		[Fact]
		public void OnlineRoomIsListedWithItsNamePasswordAndBots()
		{
			// The room creation window's bot list keeps its choice here (the window reads it when the lobby loads).
			CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.ServerCreationBotCount, 2);
			OpenLobby(online: true);
			for (int i = 0; i < 60 && !OnlineMenu.photonIsReady; i++)
			{
				Run("wait 0.1");
			}
			Assert.True(OnlineMenu.photonIsReady);

			OnlineMenu.Instance.CreateRoom("Alice's room", false, "secret");
			Run("wait 0.5");
			Assert.True(PhotonNetwork.inRoom);

			RoomInfo room = PhotonNetwork.GetRoomList().Single(r => r.name == "Alice's room");
			ServerSlot slot = Object.Instantiate(LobbyBrowser.Instance.lobbyList.slotPrefab).GetComponent<ServerSlot>();
			slot.Setup(room);
			Assert.Equal("Alice's room", slot.lobbyName.text);
			Assert.True(slot.lockedIcon.enabled);
			Assert.Equal("2", slot.botCount.text);
		}
	}
}
