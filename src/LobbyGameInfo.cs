/*
 * Shows the lobby's game-mode name, description, score target, map name and preview in NGUI
 * labels, plus a line listing active mutators or, in training, medal times. Awake subscribes
 * UpdateGameMode and UpdateMap to the LobbyController's events, and OnLocalize to the localization
 * event, so the panel redraws on each change and on a language switch. In multiplayer both
 * updaters return early until the client is in a room and not matchmaking, which leaves whatever
 * OnlineMenuBanner or the Online* setters last wrote. The mutator list is built one frame later by
 * a coroutine, and a flag lets at most one be pending.
 */
using UnityEngine;
using System.Collections;

public class LobbyGameInfo : MonoBehaviour
{
    const string MapNameFormat              = "Menu_Lobby_MapNameFormat";

    public UILabel gameModeName;
    public UILabel gameModeDesc;
    public UILabel scoreToWin;
    public UILabel mapName;
    public UILabel mutatorsLabel;
    public UITexture mapPreview;
    public Texture2D onlineTexture;

    bool _updatingMutators;

    public GameObject spinner;
    public UILabel spinnerLabel;

    public void Awake()
    {
        // The controller must already be in the scene when Awake runs, since the result is used
        // without a null check.
        LobbyController lobbyController = FindObjectOfType<LobbyController>();
        lobbyController.OnUpdateGameMode += UpdateGameMode;
        lobbyController.OnUpdateMap += UpdateMap;
        I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalize;
        mutatorsLabel.text = string.Empty;
        // In training mode the panel starts hidden, and UpdateGameMode later shows it only once
        // the first lobby character is ready.
        if ( LobbyController.trainingMode )
        {
            gameObject.SetActive( false );
        }
        spinner.SetActive(false);
        spinnerLabel.enabled = false;
    }

    protected void OnEnable()
    {
        // Deactivating the GameObject stops its coroutines, so the flag is reset here; otherwise
        // it could stay true and block every later mutator refresh.
        _updatingMutators = false;
    }

    protected void OnDestroy()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalize;
    }

    protected void OnLocalize()
    {
        if (LobbyController.Instance != null && LobbyController.Instance.GameMode != null && LobbyController.Instance.GameMode.info != null)
        {
            UpdateGameMode(LobbyController.Instance.GameMode.info);
            // With map shuffling off the selected map is shown; any nonzero shuffleMaps value
            // shows the random map info instead.
            UpdateMap(LobbyController.shuffleMaps == 0 ? LobbyController.Instance.SelectedMap : LobbyController.Instance.randomMapInfo );
        }
    }

    public void UpdateGameMode(GameMode.GameModeInfo info)
    {
        if ( LobbyController.trainingMode )
        {
            gameObject.SetActive( LobbyCharacter.characters[0].Ready );
        }
        if ( OnlineMenu.useMultiplayer )
        {
            // matchmaking in progress -> don't show game info...
            if ( ! NetworkManager.InRoom || NetworkManager.IsMatchmaking )
            {
                return;
            }
        }
        if (info != null)
        {
            gameModeName.text = info.Name;
            // An empty Description falls back to ShortDescription.
            gameModeDesc.text = info.Description.Length == 0 ? info.ShortDescription : info.Description;
            if( LobbyController.trainingMode )
            {
                UpdateTrainingInfo( info );
            }
            else
            if( !_updatingMutators )
            {
                StartCoroutine(UpdateMutatorsNextFrame());
            }
            // ShortDescription also serves as a format string with the score in {0}. In party mode
            // that number is replaced by the count of game modes enabled for partyMode, so 5
            // enabled modes put 5 in {0}.
            string scoreToWinStr = info.score.score.ToString();
            if( LobbyController.partyMode != 0 )
            {
                scoreToWinStr = LobbyController.Instance.NumberOfGameModesEnabled(LobbyController.partyMode).ToString();
            }
            scoreToWin.text = string.Format(info.ShortDescription, scoreToWinStr );            
        }
    }

    void UpdateTrainingInfo( GameMode.GameModeInfo info, bool setBasic = false )
    {
        // Basic times are used when called from UpdateMap (setBasic) or when the mode uses the
        // partial target-dummy set, and advanced times otherwise. This reads SelectedMap before
        // info is checked, so a map must be selected.
        Map.TrainingModeInfo modeInfo = setBasic || info.targetDummyUsePartialSet ? LobbyController.Instance.SelectedMap.basicTrainingMode : LobbyController.Instance.SelectedMap.advancedTrainingMode;

        // UpdateMap passes a null info, so that path always shows the times; endless target-dummy
        // modes show no times.
        if( info != null && info.targetDummyEndlessMode )
        {
            mutatorsLabel.text = string.Empty;
        }
        else
            mutatorsLabel.text = string.Format( I2.Loc.ScriptLocalization.Training_Lobby_TimesInfo, modeInfo.goldTime, modeInfo.silverTime, modeInfo.bronzeTime);
    }

    IEnumerator UpdateMutatorsNextFrame()
    {
        _updatingMutators = true;

        // The list is read one frame after the request, so mutator changes made later in that
        // frame are included; the flag is cleared right after the wait, so a later request can
        // start a new build.
        yield return null;

        _updatingMutators = false;

        string mutatorString = string.Empty;
        // Despite its name, isFirst becomes true after the first active mutator, and each later
        // name is preceded by a comma: two active mutators give "A, B".
        bool isFirst = false;

        for ( Mutator m = Mutator.Kirby; m < Mutator.Count; ++m )
        {
            if (MutatorManager.Active(m))
            {
                if (!isFirst)
                {
                    isFirst = true;
                }
                else
                {
                    mutatorString += ", ";
                }
                // The localization term for each mutator is Menu_Mutator_ followed by the enum
                // value's name.
                mutatorString += I2.Loc.LocalizationManager.GetTermTranslation("Menu_Mutator_" + m);
            }
        }

        if (string.IsNullOrEmpty(mutatorString))
        {
            mutatorsLabel.text = string.Empty;
        }
        else
        {
            mutatorsLabel.text = string.Format(I2.Loc.ScriptLocalization.Menu_Lobby_MutatorsEnabled, mutatorString);
        }
    }

    public void OnlineMenuBanner()
    {
        gameModeName.text = string.Empty;
        gameModeDesc.text = string.Empty;
        scoreToWin.text = string.Empty;
        mapName.text    = string.Empty;
        // Clears the text fields and shows the online texture; the mutators label is left as it
        // was.
        mapPreview.mainTexture = onlineTexture;
    }

    public void UpdateMap(Map map)
    {
        if ( OnlineMenu.useMultiplayer )
        {
            // matchmaking in progress -> don't show map info...
            if ( ! NetworkManager.InRoom || NetworkManager.IsMatchmaking )
            {
                return;
            }
        }
        if (map != null)
        {
            // The translation of MapNameFormat is used as a format string, with the map name in
            // {0}.
            mapName.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation(MapNameFormat), map.Name);
            if (map.previewImage != null)
            {
                // A map without a preview image keeps the previous texture.
                mapPreview.mainTexture = map.previewImage;
            }
            if( LobbyController.trainingMode )
            {
                UpdateTrainingInfo( null, true );
            }
        }
    }

    public void OnlineTitle(string message)
    {
        gameModeName.text = message;
    }

    public void OnlineMessage(string message)
    {
        gameModeDesc.text = message;
    }

    public void OnlineSubTitle(string message)
    {
        mapName.text = message;
    }

    public void ShowOnlineSpinner(bool on, string text = "")
    {
        spinner.SetActive(on);
        spinnerLabel.enabled = on;
        spinnerLabel.text = text;
    }
}
