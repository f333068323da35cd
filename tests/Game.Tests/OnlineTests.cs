// Online play: as far as one process goes (the game server is in this process, which is the master client of its
// room): HOST GAME's room creation window and a match played in the room, joining a LAN address, and a locked
// room's password prompt in the lobby browser; and with the server shared on a local port, a room that another
// process of the program hosts, found in the lobby browser and joined, and its match left.
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class OnlineTests : GameRun
	{
		/// <summary>First run: the main menu asks for a name; then HOST GAME opens the lobby's room creation window.</summary>
		private void HostGame()
		{
			Engine.LoadScene(1);
			Run("wait 0.5", "type Alice", "press Return", "press Return", "wait 0.5");
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 1.5");
			Assert.Equal("Lobby", Application.loadedLevelName);
			Assert.True(OnlineOptions.Instance.gameObject.activeInHierarchy);
			Assert.Same(OnlineOptions.Instance.serverName.gameObject, UICamera.selectedObject);
		}

		[Fact]
		public void HostGameCreatesARoomWhoseMatchEndsBackInTheRoomWithTheWinRecorded()
		{
			HostGame();
			// Return leaves the name field for the first row; Right: 5 players; down past friends only and the two
			// bot rows (fill the slots) to CREATE.
			Run("press Return", "press RightArrow");
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.True(PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
			Assert.Equal("Alice's room", PhotonNetwork.room.name);
			Assert.Equal(5, PhotonNetwork.room.maxPlayers);
			Assert.Equal("Alice's room", OnlineMenu.Instance.titleLabel.text);

			// Join on the keyboard (the player replaces a bot), then Play (above the map button).
			Run("press Space", "press Space", "wait 0.5");
			Assert.Equal("Alice", LobbyCharacter.characters[0].profile.name);
			Assert.Equal(4, LobbyCharacter.characters.Count(c => c.Ready && c.isBot));
			Run("press UpArrow", "press Return");
			for (int i = 0; i < 300 && !(GameSystem.Instance != null && GameSystem.Instance.state == GameSystem.GameState.GameOver); i++)
			{
				Run("wait 0.5");
			}
			Assert.Equal(GameSystem.GameState.GameOver, GameSystem.Instance.state);
			// The room's listing tells the lobby browser the match is over (0 lobby, 1 loading, 2 playing, 3 over); the
			// server lists it again a frame later.
			Run("wait 0.1");
			Assert.Equal(3, StartedAsListed());
			LobbyCharacter winner = GameSystem.Instance.Winner.LobbyCharacter;

			// End screen: back to the lobby, which reopens the room.
			Run("press Escape", "press Return", "wait 2");
			Assert.Equal("Lobby", Application.loadedLevelName);
			Assert.True(PhotonNetwork.inRoom);
			Assert.Equal(0, StartedAsListed());
			Assert.Equal(1, winner.wins);
			Assert.Equal(0, LobbyCharacter.characters.Where(c => c != winner).Sum(c => c.wins));
			Assert.Equal("Alice's room", OnlineMenu.Instance.titleLabel.text);
		}

		[Fact]
		public void ARoomHostedByAnotherProcessIsListedJoinedShowsItsHostsPlayerAndScoreToWinAndItsMatchIsLeft()
		{
			// A free port of this machine for the shared server (other test runs may be going on at the same time).
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
			probe.Stop();

			// The other process: a first run named Carol, HOST GAME, CREATE with the password "pw", GAME SETTINGS: score to
			// win 7, Confirm; Carol takes a slot, and 10 s later Play (three below GAME SETTINGS).
			string hostDirectory = System.IO.Directory.CreateDirectory(Path.Combine(Directory, "host")).FullName;
			File.WriteAllLines(Path.Combine(hostDirectory, "host.txt"), new[]
			{
				"wait 5", "type Carol", "press Return", "press Return", "wait 1", "press DownArrow", "press DownArrow", "press DownArrow",
				"press Return", "wait 2", "press Return", "press UpArrow", "type pw", "press Return", "press DownArrow", "press DownArrow",
				"press DownArrow", "press DownArrow", "press Return", "wait 1", "press DownArrow", "press DownArrow", "press Return", "wait 0.5",
				"press RightArrow", "press RightArrow", "press UpArrow", "press Return", "wait 0.5", "press Space", "press Space", "wait 10", "press DownArrow",
				"press DownArrow", "press DownArrow", "press Return", "wait 60"
			});
			var start = new ProcessStartInfo("dotnet") { WorkingDirectory = hostDirectory, RedirectStandardOutput = true };
			start.ArgumentList.Add(typeof(Program).Assembly.Location);
			start.ArgumentList.Add("host.txt");
			start.Environment["PHOTON_PORT"] = port;
			System.Environment.SetEnvironmentVariable("PHOTON_PORT", port);
			using Process host = Process.Start(start);
			host.OutputDataReceived += (sender, line) => { };
			host.BeginOutputReadLine();
			try
			{
				// This game: HOST GAME, back to the online menu, BROWSE ROOMS (below CREATE ROOM) until Carol's room is listed.
				HostGame();
				Run("press Escape", "wait 0.5", "press DownArrow", "press Return");
				ServerSlot slot = null;
				for (int i = 0; i < 60 && slot == null; i++)
				{
					Run("wait 0.5");
					slot = LobbyBrowser.Instance.GetComponentsInChildren<ServerSlot>().FirstOrDefault(s => s.lobbyName.text == "Carol's room");
				}
				Assert.NotNull(slot);
				Assert.True(slot.lockedIcon.enabled);

				// Once Carol has set the score, its Join button (right of the row), the password; in the room the host's
				// slotted player and score to win show in this lobby.
				Run("wait 2", "press DownArrow", "press RightArrow", "press Return", "wait 0.5", "type pw", "press Return");
				for (int i = 0; i < 20 && !(PhotonNetwork.inRoom && LobbyCharacter.characters[0].Name == "CAROL"); i++)
				{
					Run("wait 0.5");
				}
				Assert.Equal("Carol's room", PhotonNetwork.room.name);
				Assert.Equal(2, PhotonNetwork.playerList.Length);
				Assert.False(PhotonNetwork.isMasterClient);
				Assert.Equal("CAROL", LobbyCharacter.characters[0].Name);
				Assert.Equal(PhotonNetwork.masterClient.ID, LobbyCharacter.characters[0].PlayerID);
				Assert.Equal("First to 7 kills wins", Find<LobbyGameInfo>().scoreToWin.text);

				// This player takes a slot; Carol plays. Just spawned (the weapon switch window open), he leaves the match.
				Run("press Space", "press Space");
				for (int i = 0; i < 400 && !(GameSystem.Instance != null && GameSystem.Instance.state == GameSystem.GameState.MainGame); i++)
				{
					Run("wait 0.1");
				}
				int logged = Log.Count;
				Run("press Escape", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5", "press LeftArrow", "press Return", "wait 3");
				Assert.False(PhotonNetwork.inRoom);
				Assert.DoesNotContain(Log.Skip(logged), l => l.StartsWith("Exception"));
			}
			finally
			{
				System.Environment.SetEnvironmentVariable("PHOTON_PORT", null);
				host.Kill();
			}
		}

		private static int StartedAsListed()
		{
			return (int)PhotonNetwork.GetRoomList().Single().customProperties[PhotonPropertyStrings.Started];
		}

		[Fact]
		public void JoiningALanAddressFailsWithTheConnectionErrorAndBackGoesOnline()
		{
			HostGame();
			// Back from the creation window to the online menu; JOIN LAN GAME is two below CREATE ROOM.
			Run("press Escape", "wait 0.5", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.Same(LobbyJoinLAN.Instance.ipAddress.gameObject, UICamera.selectedObject);
			Assert.Equal("2500", LobbyJoinLAN.Instance.port.value);

			Run("type 192.168.1.20", "press Return", "wait 0.5");
			ConfirmPrompt prompt = Find<ConfirmPrompt>();
			Assert.Equal("Could not connect to that address.", prompt.message.text);
			Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
			Assert.False(NetworkManager.InRoom);

			// OK, then Back: the online menu again, on Photon.
			Run("press Return", "wait 0.5", "press Escape", "wait 0.5");
			Assert.False(LobbyJoinLAN.Instance.gameObject.activeSelf);
			Assert.True(NetworkManager.UsePhoton);
			Assert.Equal(LobbyController.SubMenu.OnlineMenu, LobbyController.Instance.CurrentSubMenu);
			Assert.Same(OnlineMenu.Instance.joinLANButton.gameObject, UICamera.selectedObject);
		}

		[Fact]
		public void ALockedRoomRefusesAWrongPasswordAndTriesTheRightOne()
		{
			HostGame();
			// A password: up from the first row to the password field, type it, Return back to the rows; CREATE.
			Run("press Return", "press UpArrow", "type secret", "press Return");
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			RoomInfo listing = PhotonNetwork.GetRoomList().Single();
			Assert.Equal("secret", listing.customProperties[PhotonPropertyStrings.Password]);

			// Leave the room (its only player: it closes), open the lobby browser (two below QUICK MATCH).
			Run("press Escape", "press Return", "wait 2");
			Assert.False(PhotonNetwork.inRoom);
			Run("press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.Equal(LobbyController.SubMenu.LobbyBrowser, LobbyController.Instance.CurrentSubMenu);
			Assert.Empty(PhotonNetwork.GetRoomList());

			// The room as a list received before it closed showed it.
			ServerSlot slot = Object.Instantiate(LobbyBrowser.Instance.lobbyList.slotPrefab, LobbyBrowser.Instance.lobbyList.transform).GetComponent<ServerSlot>();
			slot.Setup(listing);
			slot.JoinServer();
			OnlinePasswordEntry entry = OnlineMenu.Instance.passwordEntry;
			Assert.True(entry.gameObject.activeSelf);
			Assert.Same(entry.serverPassword.gameObject, UICamera.selectedObject);

			Run("type wrong", "press Return", "wait 0.5");
			Assert.Equal("Wrong password.", entry.warning.label.text);
			Assert.Equal(PeerState.JoinedLobby, PhotonNetwork.connectionStateDetailed);

			// The right one asks the server to join; the room has closed since, so the join fails.
			Run("press Backspace", "press Backspace", "press Backspace", "press Backspace", "press Backspace", "type secret", "press Return", "wait 0.5");
			Assert.False(PhotonNetwork.inRoom);
			Assert.Equal("The room could not be joined.", Find<ConfirmPrompt>().message.text);
		}
	}
}
