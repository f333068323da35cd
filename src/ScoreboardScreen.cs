/*
 * Runs the in-game scoreboard overlay. Activate shows it, fills the rows and subscribes to every
 * player's score and death events, so each change rebuilds the list. CloseMenu hides it and
 * removes those subscriptions. ShowScores totals scores per team, sorts the players and fills one
 * ScoreSlot per player. In team modes it also lays out a row of team score badges. The component
 * sets itself as the static Instance in Awake and hides its GameObject in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScoreboardScreen : MonoBehaviour
{
    private bool _active;
    public ObjectList scoreList;
    public UILabel scoreLabel;
    public UILabel titleLabel;
    public UILabel viewPlayerLabel;
    public UILabel gameInfoLabel;
    public UIWidget mainWidget;
    public UILabel teamScoresLabel;
    public UIWidget teamScoresContainer;
    public GameObject teamScorePrefab;
    public static ScoreboardScreen Instance { get; private set; }

	public bool Active { get { return _active; } set { _active = value; } }

    protected void Awake()
    {
        Instance = this;
    }

    protected void Start()
    {
        gameObject.SetActive(false);
    }

    public void SetScoreboardType()
    {
        if (GameSystem.gameMode.info.useTeams)
        {
            // Team modes use a taller panel to make room for the row of team scores.
            mainWidget.height = 839;
            teamScoresContainer.gameObject.SetActive(true);
            teamScoresLabel.enabled = true;
        }
        else
        {
            teamScoresContainer.gameObject.SetActive(false);
            mainWidget.height = 756;
            teamScoresLabel.enabled = false;
        }
    }

    public void Activate()
    {
        _active = true;
        gameObject.SetActive(true);
        ShowScores();
        BlackDefocus.In(GetComponent<UIWidget>().depth, -1f, -1f, 0.6f);
        titleLabel.text = I2.Loc.LocalizationManager.IsEnglish ? GameSystem.gameMode.info.Name.ToLower() : GameSystem.gameMode.info.Name;

        foreach (var player in GameSystem.Instance.players)
        {
            if (player == null) continue;
            player.OnScoreChange += RefreshScoreboard;
            player.OnDeath += RefreshScoreboardOnDeath;
        }

        // The time limit is shown only when no score target is set. Otherwise the score target is
        // shown, even when it is zero.
        if (GameSystem.gameMode.info.score.score == 0
            && GameSystem.gameMode.info.timeLimit > 0)
        {
            gameInfoLabel.text = string.Format(I2.Loc.ScriptLocalization.Menu_GameSettings_TimeLimit + ": {0}", TimeString(GameSystem.gameMode.info.timeLimit));
        }
        else
        {
            gameInfoLabel.text = string.Format(I2.Loc.ScriptLocalization.Menu_GameSettings_ScoreToWin + ": {0}", GameSystem.gameMode.info.score.score);
        }
    }

    private string TimeString(float time)
    {
        // Minutes and seconds, truncated and zero-padded: 125.7 seconds gives 02:05.
        return string.Format("{0:00}:{1:00}", (int) (time / 60f), (int) (time % 60f));
    }

    public void RefreshScoreboard(Player p, int a, int b)
    {
        ShowScores();
    }

    private void RefreshScoreboardOnDeath(Player p)
    {
        ShowScores();
    }

    protected void Update()
    {
        if (_active)
        {
            // cancel button
            if (InputManagerController.IsEscapeKeyDown() || Input.GetKeyDown(KeyboardProfile.Scoreboard) || InputManagerController.IsScoreboardKeyDown())
            {
                CloseMenu();
            }
        }

        // This runs every frame, so the hint follows the controller state while the board is open.
        viewPlayerLabel.enabled = ControllerEmoteButton.UsingController && !LobbyController.trainingMode && NetworkManager.InRoom;
    }

    public void CloseMenu()
    {
        _active = false;
        gameObject.SetActive(false);
        GameSystem.Instance.CloseScoreboard();
        BlackDefocus.Out();
        AudioManager.CancelSound();
        foreach (var player in GameSystem.Instance.players)
        {
            if (player == null) continue;
            player.OnScoreChange -= RefreshScoreboard;
            player.OnDeath -= RefreshScoreboardOnDeath;
        }
    }
    
    /// <summary>
    /// Negating both scores makes the ascending comparison put the highest team score first.
    /// </summary>
    static Comparison<EndGameScreen.TeamScore> sb = new Comparison<EndGameScreen.TeamScore>((team, otherTeam) => (-team.score).CompareTo((-otherTeam.score)));

    public void ShowScores()
    {
        int maxTeams = 8;
        int teamsBitField = 0;
        // Team ids index arrays of eight entries, and the bit field records which teams have at
        // least one player.
        int[] teamScores = new int[maxTeams];
        Color[] teamColors = new Color[maxTeams];

        List<EndGameScreen.TeamScore> tempTeamScores = new List<EndGameScreen.TeamScore>();
        foreach (var p in GameSystem.Instance.players)
        {
            if (p == null) continue;
            teamScores[p.team] += p.score;
            teamColors[p.team] = p.LobbyCharacter.teamColor;
            teamsBitField |= 1 << (p.team & 31);
        }

        if (GameSystem.gameMode.info.useTeams)
        {
            foreach(Transform t in teamScoresContainer.transform) 
            {
                // Old badges are destroyed before new ones are made. Unity carries out Destroy at
                // the end of the frame, so they stay in the container until then.
                Destroy(t.gameObject);
            }

            for (int i = 0; i < maxTeams; ++i )
            {
                // Only teams marked in the bit field get a badge, so team ids with no players are
                // skipped.
                if ((teamsBitField & (1 << i)) == 0)
                    continue; // number of teams conditions
                EndGameScreen.TeamScore ts;
                ts.teamID = i;
                ts.color = EndGameScreen.GetTeamColor(i);
                ts.score = teamScores[i];
                tempTeamScores.Add(ts);
            }
        }

        List<Player> players = new List<Player>(GameSystem.Instance.players);
        players.Sort(
            delegate(Player player, Player otherPlayer)
            {
                int c;
                // In team modes, players are grouped by team: higher team total first, lower team
                // id on a tie. Within a team, or without teams, higher score ranks first and fewer
                // deaths breaks ties. With team 0 at 10 and team 1 at 15, every team 1 player is
                // listed first.
                if (GameSystem.gameMode.info.useTeams && player.team != otherPlayer.team)
                {
                    c = -teamScores[player.team].CompareTo(teamScores[otherPlayer.team]);
                    if (c != 0) return c;
                    return player.team.CompareTo(otherPlayer.team);
                }

                c = -player.score.CompareTo(otherPlayer.score);
                if (c != 0) return c;
                return player.deaths.CompareTo(otherPlayer.deaths);
            }
        );

        // Slots are rebuilt only when the player count changes; otherwise the existing rows are
        // reused and overwritten.
        if (scoreList.slots == null || scoreList.slots.Length != players.Count)
        {
            scoreList.ClearSlots();
            scoreList.Init(players.Count, true);
        }

        scoreLabel.enabled = GameSystem.gameMode.info.showKillsSeparate;
        for (int i = 0; i < players.Count; i++)
        {
            var player = players[i];
            scoreList.slots[i].GetComponent<ScoreSlot>().SetPlayer(player);
        }

        if (GameSystem.gameMode.info.useTeams)
        {
            tempTeamScores.Sort(sb);
            int size = 0;
            for (int i = 0; i < tempTeamScores.Count; i++)
            {
                GameObject obj = Instantiate(teamScorePrefab) as GameObject;
                obj.transform.parent = teamScoresContainer.transform;
                obj.transform.localPosition = new Vector3(size, 0, 0);
                obj.transform.localScale = new Vector3(1, 1, 1);
                UILabel label = obj.GetComponentInChildren<UILabel>();
                if (label != null)
                {
                    label.text = string.Format("{0}", tempTeamScores[i].score);
                }
                UISprite sprite = obj.GetComponent<UISprite>();
                if (sprite != null)
                {
                    sprite.color = tempTeamScores[i].color;
                }
                // Badges are placed 70 units apart, and the container is shifted so the row is
                // centred. A 1000-wide panel with three teams gets 500 - 105 = 395.
                size += 70;
            }
            teamScoresContainer.leftAnchor.absolute = mainWidget.width/2 - tempTeamScores.Count*70/2;
			tempTeamScores.Clear();
        }

        if (NetworkManager.InRoom)
        {
            // In an online room the first row is selected and sent OnHover, so its highlight frame
            // shows.
            HighlightFirst();
        }
    }

    public void HighlightFirst()
    {
        if (scoreList.slots.Length == 0)
        {
            return;
        }
        UICamera.selectedObject = scoreList.slots[0];
        UICamera.Notify(UICamera.selectedObject, "OnHover", true);
    }

    public void EnableButtons(bool on)
    {
        for (int i = 0; i < scoreList.slots.Length; i++)
        {
            scoreList.slots[i].GetComponent<ScoreSlot>().EnableButton(on);
        }
    }
}
