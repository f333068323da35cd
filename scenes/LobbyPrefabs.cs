// The lobby controller's inspector values as one asset (its maps and player colours), which the lobby scene, the
// map scenes' GameSystem and the "HookManager" resource share.
using UnityEngine;

public static class LobbyPrefabs
{
	/// <summary>The map scenes, in the lobby's order.</summary>
	public static readonly string[] MapScenes = { "Museum", "Garden", "Spin" };

	public static LobbyController Controller { get; private set; }

	public static void Register()
	{
		Controller = Engine.Asset(() =>
		{
			LobbyController c = View.Obj<LobbyController>("LobbyController");
			SetValues(c);
			return c;
		});
		HookManager hooks = Engine.Asset(() => View.Obj<HookManager>("HookManager"));
		hooks.lobbyController = Controller;
		Engine.RegisterResource("HookManager", hooks.gameObject);
	}

	/// <summary>The values the lobby controller's inspector holds: maps and the colours of eight players.</summary>
	public static void SetValues(LobbyController c)
	{
		c.maps = new Map[MapScenes.Length];
		for (int i = 0; i < MapScenes.Length; i++)
		{
			c.maps[i] = new Map
			{
				sceneName = MapScenes[i],
				// Training medal times (seconds) of the map's target practice (its routes: TrainingView.Map).
				basicTrainingMode = new Map.TrainingModeInfo { goldTime = 14f, silverTime = 18f, bronzeTime = 25f },
				advancedTrainingMode = new Map.TrainingModeInfo { goldTime = 9f, silverTime = 12f, bronzeTime = 18f }
			};
		}
		c.freeForAllPlayers = new LobbyController.PlayerTeam { players = Colours(0, 8) };
		c.teamPlayers = new[]
		{
			new LobbyController.PlayerTeam { players = Colours(0, 8) },
			new LobbyController.PlayerTeam { players = Colours(1, 8) },
			new LobbyController.PlayerTeam { players = Colours(2, 8) },
			new LobbyController.PlayerTeam { players = Colours(3, 8) }
		};
	}

	private static readonly LobbyController.PlayerNameCol[] Palette =
	{
		new LobbyController.PlayerNameCol { name = "RED", color = Color.red },
		new LobbyController.PlayerNameCol { name = "BLUE", color = Color.blue },
		new LobbyController.PlayerNameCol { name = "GREEN", color = Color.green },
		new LobbyController.PlayerNameCol { name = "YELLOW", color = Color.yellow },
		new LobbyController.PlayerNameCol { name = "ORANGE", color = new Color(1f, 0.5f, 0f) },
		new LobbyController.PlayerNameCol { name = "PURPLE", color = new Color(0.4f, 0f, 1f) },
		new LobbyController.PlayerNameCol { name = "CYAN", color = Color.cyan },
		new LobbyController.PlayerNameCol { name = "PINK", color = new Color(1f, 0.4f, 0.7f) }
	};

	private static LobbyController.PlayerNameCol[] Colours(int start, int count)
	{
		LobbyController.PlayerNameCol[] list = new LobbyController.PlayerNameCol[count];
		for (int i = 0; i < count; i++)
		{
			LobbyController.PlayerNameCol p = Palette[(start + i) % Palette.Length];
			list[i] = new LobbyController.PlayerNameCol { name = p.name, color = p.color };
		}
		return list;
	}
}
