/*
 * Sends GameAnalytics design events about rounds and weapon choice, and keeps a lifetime round
 * count in PlayerPrefs. The static constructor hooks OnQuit, so the session total is sent and the
 * lifetime count saved when the game quits. Start subscribes to GameSystem's start and
 * pre-game-over events, then runs Init to load the stored count. OnStartGame records when the
 * round began. OnPreGameOver reports score spread, median and rounded duration on the authority
 * only, then raises both counters whether or not this peer is the authority.
 */
using UnityEngine;

public class GameSystemAnalytics : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances, so the stored count is read once per process even if several
    /// components start.
    /// </summary>
    static bool _hasInit;

    static int _roundCount;
    private float _roundStartTime;
    static int _totalRounds;

    public GameSystemAnalytics() : base()
    {
    }

    static GameSystemAnalytics()
    {
        GA_GameObjectManager.onQuit += OnQuit;
    }

    static void OnQuit()
    {
        // Sends this session's count; the lifetime count is saved under the "TotalSessions" key.
        GA.API.Design.NewEvent("User:RoundsInSession:" + _roundCount + "Rounds", _roundCount);
        PlayerPrefs.SetInt("TotalSessions", _totalRounds);
        PlayerPrefs.Save();
    }

    static void Init()
    {
        if (_hasInit)
            return;
        _hasInit = true;

        _totalRounds = PlayerPrefs.GetInt("TotalSessions");
        print("Total sessions played: " + _totalRounds);
    }

    static int RoundsPlayed
    {
        get { return _roundCount; }
        set { _roundCount = value; }
    }

    protected static int TotalRounds
    {
        get 
        { 
            return _totalRounds; 
        }
        
        set
        {
            _totalRounds = value;

            // Each value from 5 to 50 in steps of 5 queues one extra quit event; for example,
            // going from 9 to 10 queues "User:TotalRounds:10Rounds".
            if (_totalRounds % 5 == 0 && _totalRounds <= 50)
            {
                // The lambda captures this local copy, so later increments do not change the
                // milestone it reports.
                int milestone = _totalRounds;
                GA_GameObjectManager.onQuit += () =>
                {                    
                    GA.API.Design.NewEvent("User:TotalRounds:" + milestone + "Rounds", milestone);
                };
            }
        }
    }
    
    protected void Awake()
    {
    }

    protected void Start()
    {
        GameSystem.Instance.OnStartGame += OnStartGame;
        GameSystem.Instance.OnPreGameOver += OnPreGameOver;
        Init();
    }

    void OnPreGameOver()
    {
        if (NetworkManager.IsAuthority)
        {
            // Despite the names, highestScore ends as the minimum and lowestScore as the maximum,
            // so the reported difference is max minus min and never negative.
            int highestScore = int.MaxValue, lowestScore = int.MinValue;
            System.Collections.Generic.List<int> allScores = new System.Collections.Generic.List<int>();
            foreach (Player p in GameSystem.Instance.players)
            {
                if (p == null) continue;
                if(p.score < highestScore)
                    highestScore = p.score;
                if(p.score > lowestScore)
                    lowestScore = p.score;
                allScores.Add(p.score);
            }

            allScores.Sort();
            // For sorted scores [1,3,5,9], arrayPos is 1.5, the indices are 1 and 2, and the
            // median is (3+5)/2 = 4; for three scores both indices are 1.
            float arrayPos = (allScores.Count - 1)/2f;
            float median = (allScores[((int)arrayPos)] + allScores[(int)(arrayPos + 0.5f)])/2f;

            GA.API.Design.NewEvent("GameMode:End:ScoreDiff:" + GameSystem.gameMode.info.LoggingName, lowestScore - highestScore);
            GA.API.Design.NewEvent("GameMode:End:ScoreMedian:" + GameSystem.gameMode.info.LoggingName, median);

            // A 100-second round gives 3.33, which rounds to 3, giving 90.
            int roundTimeToNearest30Secs = Mathf.RoundToInt((Time.time - _roundStartTime) / 30f) * 30;
            GA.API.Design.NewEvent("GameMode:End:NDuration:" + GameSystem.gameMode.info.LoggingName + ":" + roundTimeToNearest30Secs + "Seconds", roundTimeToNearest30Secs);

        }
        RoundsPlayed++;
        TotalRounds++;
    }

    void OnStartGame()
    {
        // Set on every peer, not only the authority, because OnPreGameOver reads it for the
        // duration.
        _roundStartTime = Time.time;
        if (NetworkManager.IsAuthority)
        {
            int playersOn = GameSystem.Instance.players.Length;
            string serverType = NetworkManager.InRoom ? (NetworkManager.UsePhoton ? "Online" : "LAN") : "Offline";

		        GA.API.Design.NewEvent("GameMode:Begin:" + GameSystem.gameMode.info.LoggingName+ ":" + serverType + ":" + playersOn + "Players", playersOn);
		        GA.API.Design.NewEvent("GameMode:BeginOn:" + serverType + ":" + playersOn + "Players", playersOn);
                GA.API.Design.NewEvent("GameMode:DRMFree:Yes", playersOn);
        }
    }

    public static void ConfirmWeapon(Player player)
    {
        GA.API.Design.NewEvent("Player:SelectWeapon:" + GameSystem.gameMode.info.LoggingName + (string)player.PlayerProperties.killLoggingName);
    }
}
