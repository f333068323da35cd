using UnityEngine;

/// <summary>
/// A player screen's murder mystery clue card (a child of the PlayerGameScreen, which hands it its
/// player through the SetPlayer message): the player's current target and the weapon that earns the
/// bonus. The card is hidden and shows only while its player shows their clue
/// (MurderMysteryController.OnPlayerShowClue), so the others can only learn it by looking.
/// </summary>
public class MurderMysteryClues : MonoBehaviour
{
	private Player _player;
	private MurderMystery _murderMystery;
	private MurderMysteryController _controller;
	private MurderMystery.MurderGoal _goal;
	private UIWidget _card;
	private UILabel _label;

	protected void Awake()
	{
		_card = GetComponent<UIWidget>();
		_label = GetComponent<UILabel>();
		if (_label == null)
		{
			_label = GetComponentInChildren<UILabel>();
		}
		ShowCard(false);
	}

	protected void OnDestroy()
	{
		if (_murderMystery != null)
		{
			_murderMystery.OnNewGoal -= OnNewGoal;
		}
		if (_controller != null)
		{
			_controller.OnPlayerShowClue -= OnPlayerShowClue;
		}
	}

	/// <summary>
	/// Sent by PlayerGameScreen.Init to its children.
	/// </summary>
	protected void SetPlayer(Player player)
	{
		_player = player;
		_murderMystery = GameSystem.gameMode as MurderMystery;
		if (_murderMystery == null || player == null)
		{
			return;
		}
		_murderMystery.OnNewGoal -= OnNewGoal;
		_murderMystery.OnNewGoal += OnNewGoal;
		_controller = MurderMysteryController.instance;
		if (_controller != null)
		{
			_controller.OnPlayerShowClue -= OnPlayerShowClue;
			_controller.OnPlayerShowClue += OnPlayerShowClue;
		}
		MurderMystery.MurderGoal goal;
		if (_murderMystery.goals.TryGetValue(player, out goal))
		{
			OnNewGoal(player, goal);
		}
	}

	private void OnNewGoal(Player player, MurderMystery.MurderGoal goal)
	{
		if (player != _player)
		{
			return;
		}
		_goal = goal;
		RefreshTextForTranslation();
	}

	private void OnPlayerShowClue(Player player, bool show)
	{
		if (player == _player)
		{
			ShowCard(show);
		}
	}

	/// <summary>
	/// Rewrites the card; the weapon's name is a translated term.
	/// </summary>
	public void RefreshTextForTranslation()
	{
		if (_label == null || _goal == null)
		{
			return;
		}
		string target = _goal.targetPlayer != null ? _goal.targetPlayer.playerName : string.Empty;
		WeaponProperties[] weapons = Weapon.WeaponPrefabProperties;
		string weapon = (_goal.targetWeapon >= 0 && _goal.targetWeapon < weapons.Length) ? weapons[_goal.targetWeapon].WeaponName : string.Empty;
		_label.text = string.Format("{0}\n{1}\n+{2}", target, weapon, _goal.goalPoints);
	}

	private void ShowCard(bool show)
	{
		if (_card != null)
		{
			_card.alpha = show ? 1f : 0f;
		}
		else if (_label != null)
		{
			_label.alpha = show ? 1f : 0f;
		}
	}
}
