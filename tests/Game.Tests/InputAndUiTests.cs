// The game's scripts over the UI and input stand-ins: the screen fader's tween, and the keyboard profile's bindings.
using InControl;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class InputAndUiTests : GameRun
	{
		[Fact]
		public void FaderHidesItsSpriteWhenTheFadeInEndsAndKeepsItAfterAFadeOut()
		{
			Engine.LoadScene(0);
			Run("wait 0.2");
			Assert.True(ScreenFader.Instance.sprite.enabled);
			Run("wait 0.6");
			Assert.False(ScreenFader.Instance.sprite.enabled);
			// At 3.8 s in all, the fader is fading out and its sprite is back on and nearly
			// opaque.
			Run("wait 3");
			Assert.True(ScreenFader.Instance.IsFadingOut);
			Assert.True(ScreenFader.Instance.sprite.enabled);
			Assert.True(ScreenFader.Instance.sprite.alpha > 0.9f);
		}

		[Fact]
		public void KeyboardProfilePressesTheControlOfTheSavedBinding()
		{
			// The binding is stored before the scene loads so the keyboard profile picks it up at
			// start. Space also drives Action1, so holding it while J is held keeps IsPressed
			// without a new WasPressed.
			PlayerPrefs.SetInt("JumpBinding", (int)KeyCode.J);
			Engine.LoadScene(0);
			Run("wait 0.1");
			InputDevice keyboard = InputManager.Devices[0];
			Run("hold J");
			Assert.True(keyboard.Action1.WasPressed);
			Run("hold Space");
			Assert.True(keyboard.Action1.IsPressed);
			Assert.False(keyboard.Action1.WasPressed);
			Run("release J", "release Space");
			Assert.False(keyboard.Action1.IsPressed);
			Run("hold W");
			Assert.Equal(1f, keyboard.LeftStick.Y);
		}
	}
}
