/*
 * Drives the lobby's map selection panel. It fills an ObjectList with one button per map, plus a
 * trailing random-map button outside training mode. Hovering or selecting a button shows that
 * map's preview, title and description, and clicking it hands the map to
 * LobbyController.SelectMap. Activate opens the panel, rebuilding the buttons first when
 * InvalidateMaps is set, and CloseMapList hides it and gives focus back to the main menu. The
 * static Instance lets other code close the panel.
 */
using System;
using System.Collections;
using UnityEngine;

public class MapList : MonoBehaviour
{
    public static LobbyMapButton previouslySelectedButton;
    [SerializeField]
    private ObjectList _objectList;
    [SerializeField]
    public UISprite previewImage;
    [SerializeField]
    public UILabel description;
    [SerializeField]
    public UILabel mapTitle;
    private bool _active;
    private LobbyController _lobbyController;
    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;
    public static MapList Instance { get; private set; }

    void Awake()
    {
      Instance = this;
      _lobbyController = FindObjectOfType<LobbyController>();

      _objectList = GetComponentInChildren<ObjectList>();
      _windowTween = GetComponent<TweenPosition>();
      _alphaTween = GetComponent<TweenAlpha>();
      // Outside training mode the buttons are built here, before the panel is hidden; training
      // mode builds them in Start instead.
      if (!LobbyController.trainingMode)
        InitButtons();
      gameObject.SetActive(false);

      // In training mode this makes the first Activate rebuild the buttons from the current
      // profile.
      InvalidateMaps = LobbyController.trainingMode;
    }

    void Start()
    {
      if (LobbyController.trainingMode)
        InitButtons();
    }

    private void InitButtons()
    {
      // Medals and locks come from the first lobby character's profile, and are skipped when it is
      // null.
      Profile profile = LobbyCharacter.characters[0].profile;

      // Training mode has one slot per map; otherwise an extra last slot holds randomMapInfo,
      // matching the selection a few lines below.
      _objectList.Init(LobbyController.trainingMode ? _lobbyController.maps.Length : _lobbyController.maps.Length + 1);

      bool wasActive = gameObject.activeSelf;
      // The panel is switched on while the buttons are configured, then returned to its previous
      // state.
      gameObject.SetActive(true);

      for(int i = 0; i < _objectList.slots.Length; ++i)
      {
        Map map = i < _lobbyController.maps.Length ? _lobbyController.maps[i] : _lobbyController.randomMapInfo;
        _objectList.slots[i].GetComponentInChildren<UILabel>().text = map.Name;
        LobbyMapButton mapButton = _objectList.slots[i].GetComponent<LobbyMapButton>();
        mapButton.SetBackground(map.sceneName);
        if (LobbyController.trainingMode && profile != null)
        {
          // A map after the first stays locked until the previous map's advanced best time is
          // nonzero and within that map's bronze time; e.g. bronze 60 with best 55 unlocks it,
          // while best 0 (no record) or 70 keeps it locked.
          if (i != 0)
          {
            float advancedTime = profile.bestTrainingTimeAdvanced[i - 1];
            if (advancedTime > _lobbyController.maps[i - 1].advancedTrainingMode.bronzeTime || advancedTime == 0)
              mapButton.SetUnlocked(false);
          }
          mapButton.SetMedal(0, GetMedal(profile.bestTrainingTime[i], map.basicTrainingMode));
          mapButton.SetMedal(1, GetMedal(profile.bestTrainingTimeAdvanced[i], map.advancedTrainingMode));
        }
        // With convention settings every button except index 11 is locked.
        if (PlatformUtils.ConventionSettings)
        {
          if (i != 11)
            mapButton.SetUnlocked(false);
        }

        // Each closure captures the map declared inside this iteration, so every button reports
        // its own map.
        UIEventListener listener = UIEventListener.Get(_objectList.slots[i]);
        listener.onHover += (go, state) => UpdateInfo(state, map);
        listener.onSelect += (go, state) => UpdateInfo(state, map);
        listener.onClick += go =>
        {
          // In training a click goes on to the game mode list, and _keepFadeForTraining keeps
          // CloseMapList from removing the background defocus.
          if (LobbyController.trainingMode)
          {
            _keepFadeForTraining = true;
            _lobbyController.SelectMap(map);
            GameModeList.Instance.Activate();
          }
          else
            _lobbyController.SelectMap(map);
        };
      }

      gameObject.SetActive(wasActive);
    }

    private string GetMedal(float time, Map.TrainingModeInfo info)
    {
      // Times under 0.1 count as no record and become float.MaxValue, which fails finite
      // thresholds and yields MedalNone; e.g. 45 with gold 40 and silver 50 yields MedalSilver.
      if (time < 0.1f)
        time = float.MaxValue;
      if (time <= info.goldTime)
        return "MedalGold";
      if (time <= info.silverTime)
        return "MedalSilver";
      if (time <= info.bronzeTime)
        return "MedalBronze";
      return "MedalNone";
    }

    public static void CloseMenu()
    {
      // Static entry point for other code; it does nothing when no panel has awoken.
      if (Instance != null)
        Instance.CloseMenu(null);
    }

    public void CloseMenu(Map map)
    {
      // The map argument is not used; the controller's SuppressCloseMenus flag vetoes closing.
      if (!_lobbyController.SuppressCloseMenus)
        CloseMapList();
    }

    public void CloseMapList()
    {
      // Only an open panel restores the main menu and focus; the object is hidden either way.
      if (_active)
      {
        _active = false;
        _lobbyController.SetMainMenuEnabled(true);

        if (_lobbyController.CurrentSubMenu == LobbyController.SubMenu.MapSelect)
        {
          // Focus returns to the lobby's select-map option when the panel closes from the map
          // menu.
          UICamera.selectedObject = _lobbyController.selectMap.gameObject;
          _lobbyController.selectMap.GetComponent<LobbyOptionButton>().SelectUponClosingSubMenu();
        }

        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.None;

        // The defocus stays when a training click has moved on to the game mode list.
        if (_lobbyController.CurrentSubMenu != LobbyController.SubMenu.GameSettings &&
            _lobbyController.CurrentSubMenu != LobbyController.SubMenu.WeaponSwitch &&
            _lobbyController.CurrentSubMenu != LobbyController.SubMenu.MapSwitch &&
            _lobbyController.CurrentSubMenu != LobbyController.SubMenu.SaveGameMode && !_keepFadeForTraining)
          BlackDefocus.Out();
      }

      gameObject.SetActive(false);
    }

    public void SetInitial(int index)
    {
      // Practice mode has no random slot, so the first map is selected instead.
      if (index == -1 && LobbyController.trainingMode)
        index = 0;
      // An index of -1 shows the random map's info and selects the trailing random slot; e.g. with
      // 10 maps it selects slot 10.
      UpdateInfo(true, index == -1 ? _lobbyController.randomMapInfo : _lobbyController.maps[index]);
      if (index == -1)
        index = _lobbyController.maps.Length;
      UICamera.selectedObject = _objectList.slots[index];
      _objectList.slots[index].GetComponentInChildren<UIKeyNavigation>().startsSelected = true;
    }

    /// <summary>
    /// Runs SetInitial one frame later; Activate starts it only after rebuilding the buttons.
    /// </summary>
    IEnumerator SetInitialNextFrame(int indexOf)
    {
      yield return null;

      SetInitial(indexOf);
    }

    private void UpdateInfo(bool state, Map map)
    {
      // Losing hover or selection leaves the last shown info in place.
      if (state)
      {
        // The preview sprite name is the scene name followed by Icon.
        previewImage.spriteName = map.sceneName + "Icon";
        description.text = map.Description;
        mapTitle.text = map.Name;
      }
    }

    /// <summary>
    /// When set, the next Activate rebuilds every button, and Activate clears it afterward.
    /// </summary>
    public static bool InvalidateMaps;

    private bool _keepFadeForTraining;

    public void Activate()
    {
      if (InvalidateMaps)
        InitButtons();

      _active = true;
      _keepFadeForTraining = false;

      gameObject.SetActive(true);
      _lobbyController.SetMainMenuEnabled(false);

      // IndexOf yields -1 when the selected map is not in the list, and a nonzero shuffleMaps also
      // forces -1, so the random slot is highlighted.
      int indexOf = Array.IndexOf(_lobbyController.maps, _lobbyController.SelectedMap);
      if (LobbyController.shuffleMaps != 0)
        indexOf = -1;
      SetInitial(indexOf);
      // Both tweens restart from the beginning so the panel animates in each time it opens.
      _windowTween.ResetToBeginning();
      _alphaTween.ResetToBeginning();
      _windowTween.PlayForward();
      _alphaTween.PlayForward();

      _lobbyController.CurrentSubMenu = LobbyController.SubMenu.MapSelect;
      BlackDefocus.In(GetComponent<UIWidget>().depth, -1f, -1f, 0.6f);

      // After a rebuild the initial selection is applied again on the next frame.
      if (InvalidateMaps)
        StartCoroutine(SetInitialNextFrame(indexOf));

      InvalidateMaps = false;
    }
}
