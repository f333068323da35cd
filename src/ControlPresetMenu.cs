using System.Collections;
using UnityEngine;

/// <summary>
/// Window holding the controller preset list (ControlPresetOptionsList, a child). It opens from
/// the profile menu in the lobby and from the controls menu in the pause screen. The list changes
/// the profile's preset directly: Close keeps and saves it, CloseWithoutSaving puts back the preset
/// the window opened with.
/// </summary>
public class ControlPresetMenu : MonoBehaviour
{
	public static ControlPresetMenu Instance { get; private set; }

	private ControlPresetOptionsList _optionsList;
	private TweenPosition _windowTween;
	private TweenAlpha _alphaTween;

	protected void Awake()
	{
		Instance = this;
		_optionsList = GetComponentInChildren<ControlPresetOptionsList>();
		_windowTween = GetComponent<TweenPosition>();
		_alphaTween = GetComponent<TweenAlpha>();
		// Starts hidden; Awake has already set Instance for OpenMenu and the activeSelf checks.
		gameObject.SetActive(false);
	}

	protected void OnDestroy()
	{
		if (LobbyController.Instance != null)
		{
			LobbyController.Instance.OnCloseControlCustomisation -= Close;
		}
	}

	public static void OpenMenu()
	{
		Instance.Activate();
	}

	public void Activate()
	{
		gameObject.SetActive(true);

		// Rebuilt on each opening, so the row's text follows the current language.
		_optionsList.Clear();
		_optionsList.InitSettings();
		_optionsList.SetInitialPresets();
		_optionsList.RefreshAll();

		if (LobbyController.Instance != null)
		{
			// The lobby closes this sub-menu (back button, Escape) through OnCloseControlCustomisation.
			LobbyController.Instance.OnCloseControlCustomisation -= Close;
			LobbyController.Instance.OnCloseControlCustomisation += Close;
			LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.ControlCustomisation;
			CustomiseProfile.HideMenu();
		}
		else if (ControlCustomisation.Instance != null)
		{
			ControlCustomisation.Instance.SetControlContainerActive(false);
		}

		if (_windowTween != null && _alphaTween != null)
		{
			_windowTween.ResetToBeginning();
			_alphaTween.ResetToBeginning();
			_windowTween.PlayForward();
			_alphaTween.PlayForward();
		}

		UICamera.selectedObject = _optionsList.GetSlot(0);
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			BlackDefocus.SetDepth(widget.depth);
		}
	}

	/// <summary>
	/// In the pause screen nothing else closes this window, so Escape and Start do.
	/// </summary>
	protected void Update()
	{
		if (LobbyController.Instance == null && (InputManagerController.IsEscapeKeyDown() || InputManagerController.IsStartKeyDown()))
		{
			StartCoroutine(CloseNextFrame());
		}
	}

	/// <summary>
	/// One frame later, so the same press does not also reach the menu underneath.
	/// </summary>
	private IEnumerator CloseNextFrame()
	{
		yield return null;
		if (gameObject.activeSelf)
		{
			Close();
		}
	}

	/// <summary>
	/// Keeps the chosen preset and saves the profiles.
	/// </summary>
	public void Close()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		if (!PlatformUtils.ConventionSettings)
		{
			Profile.SaveProfiles();
		}
		AudioManager.ClickSound();
		Hide();
	}

	/// <summary>
	/// Puts back the preset the window opened with.
	/// </summary>
	public void CloseWithoutSaving()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		_optionsList.RevertPresetsOnCancel();
		Hide();
	}

	/// <summary>
	/// Returns to whichever menu opened the window.
	/// </summary>
	private void Hide()
	{
		gameObject.SetActive(false);

		if (LobbyController.Instance != null)
		{
			LobbyController.Instance.OnCloseControlCustomisation -= Close;
			LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.ProfileOptions;
			if (CustomiseProfile.Instance != null)
			{
				CustomiseProfile.ShowMenu(CustomiseProfile.Instance.PresetMenuButton);
			}
		}
		else if (ControlCustomisation.Instance != null)
		{
			ControlCustomisation.Instance.SetControlContainerActive(true);
		}
	}
}
