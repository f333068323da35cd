/*
 * Drives the single profile menu used both to create a new profile and to edit an existing one.
 * The static Activate stores the profile and the creation flag, then the instance fills the window
 * from them. While the window is open, name edits are validated, ragdoll and look sensitivity are
 * adjusted on local copies, and Start or X inputs are polled each frame. CreateProfile writes the
 * copies back to the profile, adds it to the profile list when it is new, saves, and refreshes the
 * lobby. Cancel, ForceCancel and deletion return the lobby to its root menu and, for a new or
 * deleted profile, free the lobby slot that held it.
 */
using System.Collections;
using UnityEngine;
using I2.Loc;
using InControl;
using Steamworks;

/// <summary>
/// Handles all of the menus related to creating and customising profiles.
/// </summary>
public class CustomiseProfile : MonoBehaviour {
	#region Variables
	/// <summary>
	/// Assigned in Awake; the static methods all go through it, so they require the menu to have
	/// woken first.
	/// </summary>
	private static CustomiseProfile _instance;
	public GameObject buttonContainer;
	public UILabel title;
	public UISprite profileNameBoxSprite;
	public UIInput profileName;
	public UILabel profileNameUneditable;
	public WarningBubble nameWarningLabel;
	public WarningBubble ragdollLockedWarning;
	/// <summary>
	/// Ragdoll choice being edited: -1 means random, and any other value indexes
	/// playerPrefab.ragdolls.
	/// </summary>
	private int _ragdoll;
	public GameObject tempWarning;
	public UIButton deleteProfile;
	public UILabel deleteButtonLabel;

	public LobbyCharacter playersLobbyCharacter;
	public Player playerPrefab;

	private ProfileOptionsList _profileOptionsList;
	public UISprite titleBarSprite;

	public GameObject levelInfo;
	public UILabel levelLabel;
	public UISprite levelProgress;
	public UILabel levelToNextLabel;
	/// <summary>
	/// Working copy, loaded from the profile in ShowProfile and written back only in CreateProfile,
	/// so cancelling discards changes.
	/// </summary>
	private float _lookSensitivity = 1f;

	private TweenPosition _windowTween;
	private TweenAlpha _alphaTween;

	/// <summary>
	/// The profile being created or edited, set by Activate and cleared by LeaveSlot.
	/// </summary>
	public static Profile Profile{
		get;
		private set;
	}

	/// <summary>
	/// True while a new profile is being made. It decides the title, whether the name is validated
	/// and the profile added to the list on confirm, and whether cancelling leaves the lobby slot.
	/// </summary>
	public static bool Creation{
		get;
		private set;
	}

	public static CustomiseProfile Instance{
		get{
			return _instance;
		}
	}
	
	public GameObject PresetMenuButton{
		get{
			return _profileOptionsList.presetMenuButton;
		}
	}

    public GameObject KeyConfigButton
    {
        get
        {
            return _profileOptionsList.keyConfigButton;
        }
    }
	#endregion

	#region Events
	/// <summary>
	/// Hides the window and both warnings at startup; Activate shows them again.
	/// </summary>
	protected void Awake(){
		_instance = this;
		_profileOptionsList = this.GetComponentInChildren<ProfileOptionsList>();
		_windowTween = GetComponent<TweenPosition>();
		_alphaTween = GetComponent<TweenAlpha>();
		gameObject.SetActive(false);
		nameWarningLabel.gameObject.SetActive(false);
		ragdollLockedWarning.gameObject.SetActive(false);
	}

	// Update is called once per frame
	protected void Update(){
		// X deletes only while the delete button is visible, so it shares that button's
		// conditions.
		if(InputManagerController.IsXKeyDown() && deleteProfile.gameObject.activeSelf){
			DeleteProfile();
		}
		// A left slot holds no controller (null), a disconnected one InputDevice.Null (deleting the profile leaves the slot).
		if((Creation && (InputManagerController.IsStartKeyDown())) || (playersLobbyCharacter != null && (playersLobbyCharacter.Controller ?? InputDevice.Null) != InputDevice.Null && playersLobbyCharacter.Controller.StartWasPressed)){
			// HideMenu turns buttonContainer off, so Start is ignored while the menu is hidden.
			if(_instance.buttonContainer.activeSelf){
				//Without this new-profile-creation triggers OnSubmit
				StartCoroutine(ConfirmNextFrame());
			}
		}
		// Moves the delete label's anchor to 50 when a controller is in use and to 10 otherwise.
		deleteButtonLabel.leftAnchor.absolute = (ControllerEmoteButton.UsingController ? 50 : 10);
	}

	private IEnumerator ConfirmNextFrame(){
		yield return null;
		CreateProfile(true);
	}
	#endregion

	/// <summary>
	/// Validates on every edit without trimming, so spaces being typed are not removed mid-edit.
	/// </summary>
	public void NameChange() {
		ValidateName(false);
	}

	public void SubmitName() {
		ValidateName();
		// rely on profile menu to select the ragdoll option
	}

	/// <summary>
	/// Returns false for an empty name, a name equal to the "creating profile" placeholder, or a
	/// name that matches another profile case-insensitively (for example "bob" against an existing
	/// "Bob"). The profile being edited is skipped in that comparison, so keeping its own name
	/// passes. A duplicate shows its warning but still goes on to the placeholder check.
	/// </summary>
	private bool ValidateName(bool trim=true) {
		if (trim) {
			profileName.value = profileName.value.Trim();
		}
		var nameExists = false;
		foreach (var p in Profile.profiles) {
			if (p != Profile && string.Compare(p.name, profileName.value, System.StringComparison.OrdinalIgnoreCase)==0) {
				nameExists = true;
			}
		}

		nameWarningLabel.ResetWarning();
		if (profileName.value.Length == 0) {
			nameWarningLabel.ShowWarning(ScriptLocalization.Menu_Lobby_ProfileMenu_NameCantEmpty);
			nameWarningLabel.gameObject.SetActive(true);
            return false;
		} else if (nameExists) {
			nameWarningLabel.ShowWarning(ScriptLocalization.Menu_Lobby_ProfileMenu_NameExists);
            nameWarningLabel.gameObject.SetActive(true);
        } 

		if (string.Compare(profileName.value, ScriptLocalization.Menu_Lobby_ProfileMenu_CreatingProfile, System.StringComparison.OrdinalIgnoreCase)==0 ) {
			nameWarningLabel.ShowWarning(ScriptLocalization.Menu_CustomiseProfile_CantUseName);
			nameWarningLabel.gameObject.SetActive(true);
			return false;
		}

		return !nameExists;
	}

	/// <summary>
	/// Steps by i and wraps through -1 (random) at both ends. For example, with 4 ragdolls,
	/// stepping +1 from 3 gives -1, and stepping -1 from -1 gives 3. It keeps stepping past every
	/// index HasRagdoll rejects.
	/// </summary>
	public void RagdollIncrement(int i) {
        if (PlatformUtils.ConventionSettings)
            return;
		do {
			_ragdoll += i;
			if (_ragdoll >= playerPrefab.ragdolls.Length) _ragdoll = -1;
			if (_ragdoll < -1) _ragdoll = playerPrefab.ragdolls.Length - 1;
		} while (!playerPrefab.HasRagdoll(_ragdoll));
	}

	/// <summary>
	/// Returns the label for the current choice and shows the lock warning when the profile's level
	/// is below the ragdoll's unlock level. An index past the array shows as unknown with unlock
	/// level 0.
	/// </summary>
	public string RagdollSettingValue() {
		if (_ragdoll == -1) {
			ragdollLockedWarning.ResetWarning();
			ragdollLockedWarning.gameObject.SetActive(false);
			return ScriptLocalization.Menu_Generic_Random;
		} else {
			var term = (_ragdoll>=playerPrefab.ragdolls.Length ? ScriptLocalization.Menu_Lobby_Browser_Unknown : LocalizationManager.GetTermTranslation("Ragdoll_" + playerPrefab.ragdolls[_ragdoll].displayName));
			var rl = (_ragdoll>=playerPrefab.ragdolls.Length ? 0 : playerPrefab.ragdolls[_ragdoll].UnlockLevel);
			if (Profile.level < rl) {
				ragdollLockedWarning.gameObject.SetActive(true);
				ragdollLockedWarning.ShowWarning(string.Format(ScriptLocalization.Menu_Lobby_ProfileMenu_RagdollUnlockWarning, rl));
				term = string.Format("(PADLOCK) {0}", term);
			} else {
				ragdollLockedWarning.ResetWarning();
				ragdollLockedWarning.gameObject.SetActive(false);
			}
			return term;
		}
	}

	/// <summary>
	/// Changes the value by 0.1 per unit of i. A decrease below 0.1 and an increase from 2.9 or
	/// above are ignored, which keeps the shown value (times 10, rounded) at about 0 to 30.
	/// </summary>
	public void LookSettingIncrement(int i){
		print("Increment look "+i+" sensitvity: "+_lookSensitivity);
		if(Profile != null){
			//Case where we've hit the end of the categories
			if((_lookSensitivity < 0.1f && i < 0)
				|| (_lookSensitivity >= 2.9f && i > 0)){
				i = 0;
			}
			_lookSensitivity += i*0.1f;
		}
	}

	public string LookSettingValue(){
		// Shows 10 with no profile, matching the default sensitivity of 1.
		return (Profile == null ? "10" : Mathf.Round(_lookSensitivity*10).ToString());
	}
    

	/// <summary>
	/// Creates the profile.
	/// </summary>
	public void CreateProfileFromButton() {
		CreateProfile(false);
	}

	/// <summary>
	/// The steps run in this order: an open skins picker consumes the confirm and closes; an empty
	/// name does nothing; a ragdoll above the profile's level shows an error; and on creation an
	/// invalid name stops the confirm. Only after these checks are the edits written to the
	/// profile.
	/// </summary>
	public void CreateProfile(bool usedController = true){
		if(_profileOptionsList.skinsPickerOpen){
			_profileOptionsList.CloseSkinsPicker(usedController, true);
			return;
		}

		if(profileName.value == string.Empty){
			return;
		}

		// Random (-1) or an index past the array counts as unlock level 0, so it is never locked.
		int ragdollLevel = (_ragdoll == -1 || _ragdoll >= playerPrefab.ragdolls.Length ? 0 : playerPrefab.ragdolls[_ragdoll].UnlockLevel);
		if (Profile.level < ragdollLevel) {
			ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_Lobby_ProfileMenu_RagdollUnlockError, _profileOptionsList.ragdollSetting);
			return;
		}

        // check for invalid name
        if (Creation && !ValidateName())
            return;
        
        _profileOptionsList.SaveInvertSettings();
		Profile.name = profileName.value;
		Profile.lookSensitivity = _lookSensitivity;
		Profile.ragdoll = _ragdoll;
        Profile.favouriteWeapon = _profileOptionsList.FavouriteWeapon;


        if (Creation){
			// Editing changes the existing profile in place, so only a new profile is added to the
			// list.
			Profile.profiles.Add(Profile);
		}
        // Under convention settings the changes stay in memory and are not saved.
        if (!PlatformUtils.ConventionSettings)
		    Profile.SaveProfiles();

		// Update lobby character and menu.
		// Important to do first visually, in case the redo of the menu causes them to choose a new player.
		if(LobbyController.Instance != null){
			LobbyController.Instance.SlotsChanged();
			LobbyController.Instance.ReturnToRootMenu();
			if(NetworkManager.InRoom){
				LobbyController.Instance.SyncNames();
			}
		}

		AudioManager.ClickSound();
		Deactivate();
	}

	/// <summary>
	/// Cancels the current profile creation.
	/// </summary>
	public static void Cancel(bool useController = false){
		if(LobbyController.Instance != null){
			if(!_instance._profileOptionsList.skinsPickerOpen){
				LobbyController.Instance.ReturnToRootMenu();
				if(Creation){
					LeaveSlot();
				}
				_instance.Deactivate();
			}
			else{
				_instance._profileOptionsList.CloseSkinsPicker(useController, false);
			}
		}
	}

	/// <summary>
	/// Same as Cancel, but does not stop for an open skins picker.
	/// </summary>
	public static void ForceCancel(){
		if(LobbyController.Instance != null){
			LobbyController.Instance.ReturnToRootMenu();
			if(Creation){
				LeaveSlot();
			}
			_instance.Deactivate();
		}
	}

	public void Deactivate(){
		BlackDefocus.Out();
		_instance._profileOptionsList.CloseSkinsPicker(false, false);
		_instance._profileOptionsList.ClearList();
		_instance.gameObject.SetActive(false);
		if(profileName.gameObject.activeSelf){
			_instance.profileName.GetComponent<ControllerTextField>().Deselect();
		}
    }

	/// <summary>
	/// Profile and Creation must be set before the instance Activate runs, because that method
	/// reads both.
	/// </summary>
	public static void  Activate(Profile profile, bool creation = false){
		CustomiseProfile.Creation = creation;
		CustomiseProfile.Profile = profile;
		_instance.Activate();
	}

	/// <summary>
	/// With a lobby present, Cancel also runs. If the picker was open, Cancel closes the picker;
	/// otherwise Cancel returns to the root menu and closes the window a second time.
	/// </summary>
	public void CloseMenu(){
		if(!_profileOptionsList.skinsPickerOpen){
			Deactivate();
		}
		if(LobbyController.Instance != null){
			Cancel();
		}
	}

	/// <summary>
	/// Temporary profiles cannot be deleted; the prompt calls back ConfirmedDelete or
	/// CancelledDelete.
	/// </summary>
	public void DeleteProfile(){
		if(!Profile.tempProfile){
            ConfirmPrompt.ShowPrompt(string.Format(ScriptLocalization.Menu_Lobby_ProfileMenu_DeleteProfilePrompt, Profile.name), ConfirmedDelete, CancelledDelete, false);
		}
	}

	/// <summary>
	/// Reactivates this window, restores the option selection, and puts the background defocus back
	/// at the window's depth.
	/// </summary>
	private void CancelledDelete(){
		gameObject.SetActive(true);
		SelectFirstInOptionList();
		BlackDefocus.In(GetComponent<UIWidget>().depth);
	}
	private void ConfirmedDelete(){
		Profile.profiles.Remove(Profile);
		Profile.SaveProfiles();
		if(LobbyController.Instance != null){
			LeaveSlot();
		}
		// StartCoroutine needs an active object, so an inactive menu is closed at once instead of
		// on the next frame.
		if(gameObject.activeSelf){
			StartCoroutine(CloseMenuNextFrame());
		}
		else{
			CloseMenu();
		}
	}

	private IEnumerator CloseMenuNextFrame(){
		yield return null;
		CloseMenu();
	}
	/// <summary>
	/// Frees the slot of every local lobby character holding the edited profile, clears Profile,
	/// and clamps that character's profileIndex to the profile count so it stays within range after
	/// a deletion.
	/// </summary>
	private static void LeaveSlot(){
		for(int i = 0; i < LobbyCharacter.characters.Length; i++){
			LobbyCharacter lc = LobbyCharacter.characters[i];
			if(lc.profile == Profile && lc.Local){
				LobbyController.Instance.LeaveSlot(i);
				Profile = null;
				if(lc.profileIndex > Profile.profiles.Count){
					lc.profileIndex = Profile.profiles.Count;
				}
			}
		}
		LobbyController.Instance.SlotsChanged();
	}

	/// <summary>
	/// Refuses while another submenu is open. Editing takes the name, ragdoll and colour from the
	/// lobby character holding the profile; creation starts with a blank name, a random ragdoll and
	/// a red title bar.
	/// </summary>
	private void Activate(){
		if(LobbyController.InSubmenu()) {
			print("Not creating profile; in submenu "+LobbyController.Instance.CurrentSubMenu);
			return;
		}

		gameObject.SetActive(true);
		
		title.text = CustomiseProfile.Creation ? ScriptLocalization.Menu_Lobby_ProfileMenu_Title : ScriptLocalization.Menu_Lobby_ProfileMenu_EditTitle;

		Color color = Color.black;
		if (!Creation) {
			// load profile settings
			playersLobbyCharacter = LobbyCharacter.GetLobbyCharacterWithProfile(Profile);
			color = playersLobbyCharacter.color;
			titleBarSprite.color = color;
			profileName.value = Profile.name;
			_ragdoll = Profile.ragdoll;
			playersLobbyCharacter.tutorialText = string.Empty;

		} else {
			profileName.value = string.Empty;
			titleBarSprite.color = new Color(1, 0, 82f/255f); // MENU_RED
			_ragdoll = -1;
			playersLobbyCharacter = null;
		}

		profileName.defaultText = ScriptLocalization.Menu_Lobby_ProfileMenu_EmptyNameText;
		EnableProfileName(true);
		profileNameUneditable.text = Profile.name.ToUpper();
		
		// The delete button is shown only for an edited, non-temporary profile whose name is not
		// synced, with no skins picker open; in convention mode it also needs online multiplayer.
		deleteProfile.gameObject.SetActive(!_profileOptionsList.skinsPickerOpen 
             && !Profile.tempProfile 
			 && !Profile.syncUserName 
			 && (!ConventionModeOptions.ConventionMode || OnlineMenu.useMultiplayer)
			 && !Creation);

		//Prevents profile changing while options open
		if(LobbyController.Instance != null){
			LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.ProfileOptions;
			LobbyController.Instance.DeactivateMenu();
		}


		_profileOptionsList.EnableLevelInfo(!Creation);

		// Level info
		if(levelInfo.activeSelf){
            levelLabel.transform.parent.GetComponent<UISprite>().color = color;
			levelLabel.text = Profile.level.ToString();
			int expRequired = LevelSlot.GetExpRequired(Profile.level);
			// Shows progress toward the next level as a fraction. For example, 50 XP of 200
			// required fills 0.25 and reads "XP 50/200".
			levelProgress.fillAmount = (float)Profile.levelProgress / (float)expRequired;
			levelToNextLabel.text = "XP " + Profile.levelProgress + "/" + expRequired;
		}


		_windowTween.ResetToBeginning();
		_alphaTween.ResetToBeginning();
		_windowTween.PlayForward();
		_alphaTween.PlayForward();
		BlackDefocus.In(GetComponent<UIWidget>().depth);
		
		ShowProfile();
		StartCoroutine(SetInitial());

		tempWarning.SetActive(Profile.tempProfile);
	}

	/// <summary>
	/// A temporary profile gets the read-only label instead of the input field.
	/// </summary>
	private void EnableProfileName(bool on){
		if(on){
			profileName.gameObject.SetActive(!Profile.tempProfile);
			profileNameUneditable.gameObject.SetActive(!profileName.gameObject.activeSelf);
		}else{
			profileName.gameObject.SetActive(false);
			profileNameUneditable.gameObject.SetActive(false);
		}
	}

    //Displays the given profile's information. This is public for the SkinsMenu to refresh on changes to look etc.
	public static void RefreshProfile(){
		if (CustomiseProfile.Instance != null){
			CustomiseProfile.Instance.ShowProfile();
		}
	}

	/// <summary>
	/// Reloads the sensitivity from the profile, discarding unsaved changes, and builds the option
	/// list the first time it has no first slot.
	/// </summary>
	private void ShowProfile(){
		_lookSensitivity = Profile.lookSensitivity;
		if(_profileOptionsList != null){
			_profileOptionsList.RefreshAll();
		}
			if(_profileOptionsList.GetSlot(0) == null){
			_profileOptionsList.InitList();
		}
	}

	/// <summary>
	/// Selection waits one frame so the newly activated widgets exist; the hover state waits one
	/// more frame, after the selection has been set.
	/// </summary>
	private IEnumerator SetInitial(){
		yield return null;
		if(Creation){
			UICamera.selectedObject = profileName.gameObject;
		}else{
			SelectFirstInOptionList();
		}
		
		yield return null;
		UIButton sb = UICamera.selectedObject.GetComponent<UIButton>();
		if(sb != null){
			sb.state = UIButtonColor.State.Hover;
		}
	}

	/// <summary>
	/// Under convention settings, selection goes to the aim-invert option instead of the first
	/// option.
	/// </summary>
	public static void SelectFirstInOptionList(){
		if(!PlatformUtils.ConventionSettings){
			_instance._profileOptionsList.SelectFirst();
		}else{
			UICamera.selectedObject = _instance._profileOptionsList.aimInvert.gameObject;
		}
	}

	public static void HideMenu(){
		_instance.GetComponent<UIWidget>().alpha = 0;
		_instance.buttonContainer.SetActive(false);
	}

	/// <summary>
	/// selectOnShow must carry a UIButton, because its hover state is set without a null check.
	/// </summary>
	public static void ShowMenu(GameObject selectOnShow = null){
		_instance.GetComponent<UIWidget>().alpha = 1;
		_instance.buttonContainer.SetActive(true);
		BlackDefocus.SetDepth(_instance.GetComponent<UIWidget>().depth);
		if(selectOnShow != null){
			UICamera.selectedObject = selectOnShow;
			selectOnShow.GetComponent<UIButton>().state = UIButtonColor.State.Hover;
		}
	}

	/// <summary>
	/// Unlike Activate, this hides the delete button in any convention mode, with no exception for
	/// online multiplayer.
	/// </summary>
	public void EnableMainProfileOptions(bool on){
		EnableProfileName(on);
		deleteProfile.gameObject.SetActive(!_profileOptionsList.skinsPickerOpen
             && !ConventionModeOptions.ConventionMode
			 && !Profile.tempProfile 
			 && !Profile.syncUserName 
			 && !Creation);
		// A temporary profile's name input is disabled as well as hidden.
		profileName.enabled = !Profile.tempProfile;
	}
}
