// The convention build (the scenes without MainMenu): from the splash to the lobby, a match of two pads, X and Y in
// the pause menu hand the match to bots (attract mode), whose end screen goes on by itself, until a key (a
// pad's button too) is pressed.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ConventionTests : GameRun
	{
		[Fact]
		public void XAndYHandTheMatchToBotsThatPlayOnUntilAPadsButtonBringsThePlayersBack()
		{
			Scenes.Register(mainMenu: false);
			Engine.LoadScene(0);
			Run("wait 5");
			Assert.Equal("Lobby", Application.loadedLevelName);
			// Two pads join; the second's Action1 opens the map list, the first's picks Random; Up reaches Play.
			Run("pad 1 press Action1", "pad 2 press Action1", "wait 0.5", "pad 1 press Action1", "wait 0.5", "pad 1 press DPadUp", "wait 0.5", "pad 1 press Action1", "wait 20");
			Assert.Equal(GameSystem.GameState.MainGame, GameSystem.Instance.state);
			LobbyCharacter[] players = LobbyCharacter.characters;

			Run("pad 1 press Start", "pad 1 press Action3 Action4", "wait 3");
			Assert.True(PlatformUtils.ConventionAttractMode);
			Assert.Equal(GameSystem.GameState.MainGame, GameSystem.Instance.state);
			Assert.Equal(4, GameSystem.Instance.players.Count(p => p.LobbyCharacter.isBot));
			string map = Application.loadedLevelName;
			for (int i = 0; i < 1200 && Application.loadedLevelName == map; i++) Run("wait 0.1");
			Run("wait 3");
			Assert.Equal(GameSystem.GameState.MainGame, GameSystem.Instance.state);

			Run("pad 2 press Action1", "wait 1");
			Assert.False(PlatformUtils.ConventionAttractMode);
			Assert.Equal(players, LobbyCharacter.characters);
			Run("wait 13");
			Assert.Equal(GameSystem.GameState.MainGame, GameSystem.Instance.state);
			Assert.Equal(2, GameSystem.Instance.players.Count(p => !p.LobbyCharacter.isBot));
		}
	}
}
