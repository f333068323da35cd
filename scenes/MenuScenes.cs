// The splash screen (scene 0), the main menu with its name prompt, and the loading screen.
using UnityEngine;

public static class MenuScenes
{
	/// <summary>
	/// Fades, then goes on to the main menu; the kept singletons are born here, and the options window, hidden, applies
	/// the stored volumes and graphics (GraphicsOptions does that where there is a SplashScreen). The title is blank art.
	/// </summary>
	public static void Splash()
	{
		View.Obj<SplashScreen>("Splash");
		GameObject ui = View.UIRoot();
		Common.Fader(ui);
		View.Sprite(ui, "Title");
		Common.Persistent();
		OptionsView.Build(ui).GetComponent<UIWidget>().alpha = 0f;
	}

	public static void MainMenu()
	{
		Common.Persistent();
		GameObject ui = View.UIRoot();
		Common.Fader(ui);
		Common.Defocus(ui);
		View.Obj<LobbyBackgroundController>("MenuBackground");

		GameObject menu = View.Obj("Menu", ui);
		MainMenuController main = menu.Add<MainMenuController>();
		main.playButton = MenuButton(menu, "Play", "Menu_Main_Play", View.Call(main, "Play"));
		main.trainingButton = MenuButton(menu, "Training", "Menu_Main_Training", View.Call(main, "Training"));
		main.onlineButton = MenuButton(menu, "Online", "Menu_Main_Online", View.Call(main, "PlayMatchmaking"));
		main.hostGameButton = MenuButton(menu, "HostGame", "Menu_Main_HostGame", View.Call(main, "PlayHostGame"));
		main.optionsButton = MenuButton(menu, "Options", "Menu_Main_Options");
		main.creditsButton = MenuButton(menu, "Credits", "Menu_Main_Credits", View.Call(Credits(ui), "Show"));
		main.exitButton = MenuButton(menu, "Exit", "Menu_Main_Exit", View.Call(main, "Exit"));
		View.Column(main.playButton, main.trainingButton, main.onlineButton, main.hostGameButton, main.optionsButton, main.creditsButton, main.exitButton);
		main.pitchTween = View.Fade(View.Obj("Pitch", menu), 0f, 1f);
		main.primaryUserInfo = View.Obj("PrimaryUserInfo", menu);

		GameObject beta = View.Obj("BetaSplash", ui, typeof(UILabel));
		beta.Add<BetaSplashMessage>().skip = true;

		GameObject prompt = View.Obj("NamePrompt", ui, typeof(UIWidget));
		InitialProfile initial = prompt.Add<InitialProfile>();
		View.Label(prompt, "Title", "Menu_Main_EnterYourName");
		GameObject field = View.Obj("NameInput", prompt, typeof(UISprite), typeof(BoxCollider));
		initial.profileName = field.Add<UIInput>();
		initial.profileName.label = View.Label(field, "Label", "");
		initial.profileName.onSubmit.Add(View.Call(initial, "SubmitName"));
		initial.profileName.onChange.Add(View.Call(initial, "NameChange"));
		initial.confirmButton = View.Button(prompt, "Confirm", "Menu_Generic_ConfirmPromptOkay", View.Call(initial, "Confirm"));
		View.Column(initial.profileName, initial.confirmButton);
		initial.nameWarningLabel = Common.Warning(prompt);

		Common.SpecialXPDay(ui);
		Common.Prompt(ui);
		// The options' controls open the key bindings, and the options look at them when Start is pressed.
		ProfileView.KeyBindings(ui);
		GraphicsOptions options = OptionsView.Build(ui);
		main.optionsButton.onClick.Add(View.Call(options, "Activate"));
	}

	/// <summary>
	/// The credits window (it hides itself when it starts): the text scrolls up by itself or by the left stick, and
	/// Escape closes it. The text and the Photon logo are blank placeholders.
	/// </summary>
	private static Credits Credits(GameObject ui)
	{
		GameObject go = View.Window(ui, "Credits", 20);
		Credits credits = go.Add<Credits>();
		View.Label(go, "Title", "Menu_Main_Credits");
		credits.photonSprite = View.Sprite(go, "PhotonLogo");
		GameObject scroll = View.Obj("Scroll", go, typeof(UIPanel), typeof(UIScrollView), typeof(CreditsScroll));
		View.Label(scroll, "Text", "");
		return credits;
	}

	/// <summary>A main-menu button: its label changes colour with the button's state.</summary>
	private static UIButton MenuButton(GameObject parent, string name, string term, params EventDelegate[] onClick)
	{
		UIButton button = View.Button(parent, name, term, onClick);
		MenuOptionButton option = button.Add<MenuOptionButton>();
		option.label = button.GetComponentInChildren<UILabel>();
		option.label.Add<TweenColor>().enabled = false;
		return button;
	}

	/// <summary>Loads the map that the lobby chose.</summary>
	public static void Loading()
	{
		View.Obj<LoadingController>("Loading");
		GameObject ui = View.UIRoot();
		View.Label(ui, "Loading", "Menu_Loading_Title");
	}
}
