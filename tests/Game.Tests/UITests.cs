/*
 * Drives the UI screens through the engine loop. Start boots a host in a temp folder, clears the
 * prefs and sets the agreement and first-login flags. Each test then waits with Engine.Run for the
 * scene and screen changes that follow. The tests check the intro-to-loader flow, login, message
 * boxes, fades, overlay screens, scene changes and UI reset, mostly through IsVisible, panel alpha
 * and SceneManager's current scene and state.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class UITests
{
	static UIManager UI { get { return UIManager.Instance; } }

	static void Start(bool agreed)
	{
		string dir = Path.Combine(Path.GetTempPath(), "uitests");
		Host.Boot(dir);
		PlayerPrefs.DeleteAll();
		LocalInfo.playAgree = agreed;
		GameInfo.isNotFirstLogin = false;
	}

	static SceneBase Scene { get { return SceneManager.Instance.current; } }

	[Fact]
	public void Intro_stays_then_fades_out_to_the_agreement_and_agreeing_goes_on_to_the_loader()
	{
		Start(false);
		// On a first start without agreement the intro shows, and the loader scene arrives no
		// earlier than 2.5 seconds of game time. By then the texts are loaded and the fade panel
		// is fully opaque.
		Assert.True(Engine.Run(() => UI.intro.IsVisible(), 1f));
		Assert.True(Engine.Run(() => Scene is SceneLoader, 5f));
		Assert.True(Time.time >= 2.5f);
		Assert.True(Tm.completed);
		Assert.Equal(1f, UI.fade.GetComponent<UIFade>().uiPanel.alpha);
		Assert.True(Engine.Run(() => UI.agree.IsVisible(), 0.1f));
		Assert.False(UI.intro.IsVisible());
		// The agreement screen appears under the fade, and the fade then clears within a second.
		Assert.True(Engine.Run(() => !UI.fade.IsVisible(), 1f));
		Assert.True(LocalInfo.playAgree);

		// Press calls the named handler on the named screen and returns true when it ran; the
		// agreement then hides and the loader enters its Patch state.
		Assert.True(Host.Press("UIAgree", "OnAgree", null));
		Assert.False(UI.agree.IsVisible());
		Assert.Equal(SceneLoaderState.Patch, Scene.currentState);
		// The wait result isn't asserted; the step only gives the loader label up to a second to
		// turn on before its text is read.
		Engine.Run(() => UI.loader.GetComponent<UILoader>().lblText.gameObject.activeSelf, 1f);
		UILoader loader = UI.loader.GetComponent<UILoader>();
		Assert.True(UI.loader.IsVisible());
		Assert.Equal(Tm.Text("T_UI_LOADER_CONNECTING"), loader.lblText.text);
		Assert.False(loader.goAccount.activeSelf);
		Assert.False(loader.sprProgress.gameObject.activeSelf);
	}

	[Fact]
	public void A_later_start_skips_the_agreement_and_the_account_choice_logs_in()
	{
		Start(true);
		// Setting isNotFirstLogin after Start makes this a later start: the loader comes in under
		// 2 seconds, with no fade and no agreement screen.
		GameInfo.isNotFirstLogin = true;
		Assert.True(Engine.Run(() => Scene is SceneLoader, 5f));
		Assert.True(Time.time < 2f);
		Assert.False(UI.fade.IsVisible());
		Assert.True(Engine.Run(() => UI.loader.IsVisible(), 0.1f));
		Assert.False(UI.agree.IsVisible());
		Assert.Equal(SceneLoaderState.Patch, Scene.currentState);
		Engine.Run(() => UI.loader.GetComponent<UILoader>().lblText.gameObject.activeSelf, 1f);

		UILoader loader = UI.loader.GetComponent<UILoader>();
		loader.ShowAccount(true);
		int port = Defines.port;
		// Defines.port is swapped for 1 only around the press and put back afterwards, so later
		// tests see the configured port.
		Defines.port = 1;
		Assert.True(Host.Press("UILoader", "OnFacebook", null));
		SyriRelNetBase<NetFront>.Instance.disconnectReserved = true;
		Defines.port = port;
		Assert.Equal(LoginType.Facebook, LocalInfo.loginType);
		// Choosing Facebook stores the login type, moves the loader to Login and hides the account
		// panel.
		Assert.Equal(SceneLoaderState.Login, Scene.currentState);
		Assert.False(loader.goAccount.activeSelf);
	}

	[Fact]
	public void Message_boxes_call_back_when_confirmed_or_after_their_seconds()
	{
		Start(true);
		int calls = 0;
		UIManager.Verify("v", () => calls++);
		UIMsgBox box = UI.msgBox.GetComponent<UIMsgBox>();
		Assert.Equal("v", box.lblText.text);
		Assert.True(box.btnOk.activeSelf);
		box.OnOk();
		Assert.Equal(1, calls);
		Assert.False(UI.msgBox.IsVisible());

		// With false as the last argument the box stays visible after OK, although the callback
		// still runs.
		UIManager.ShowMsgBox(MsgBoxType.Verify, "stay", () => calls++, false);
		box.OnOk();
		Assert.Equal(2, calls);
		Assert.True(UI.msgBox.IsVisible());

		UIManager.ShowMsgDisconnected("gone", 3, () => calls++);
		Assert.False(box.btnOk.activeSelf);
		Engine.Run(() => false, 1f);
		UIManager.ShowMsgDisconnected("gone", 3, () => calls += 10); // a second connection lost meanwhile
		// The count reaches 13 (2 + 1 + 10) only between 2.9 and 3.1 seconds after the first call.
		// So the second call, made one second in, adds its callback without restarting the
		// three-second countdown.
		Assert.False(Engine.Run(() => calls == 13, 1.9f));
		Assert.True(Engine.Run(() => calls == 13, 0.2f));
		Assert.False(UI.msgBox.IsVisible());
	}

	[Fact]
	public void Fade_moves_the_panel_alpha_over_its_time_and_calls_back()
	{
		Start(true);
		bool done = false;
		UIManager.Fade(FadeType.Out, 1f, () => done = true);
		UIPanel panel = UI.fade.GetComponent<UIFade>().uiPanel;
		Assert.Equal(0f, panel.alpha);
		// Halfway through a one-second fade-out the alpha must be between 0.3 and 0.7. The
		// callback must run within the next 0.6 seconds.
		Engine.Run(() => false, 0.5f);
		Assert.InRange(panel.alpha, 0.3f, 0.7f);
		Assert.True(Engine.Run(() => done, 0.6f));
		Assert.Equal(1f, panel.alpha);
		// A finished fade-out leaves the fade screen visible at alpha 1; only the fade-in below
		// hides it.
		Assert.True(UI.fade.IsVisible());

		UIManager.Fade(FadeType.In, 0.5f);
		Assert.True(Engine.Run(() => !UI.fade.IsVisible(), 0.6f));
		Assert.Equal(0f, panel.alpha);
	}

	[Fact]
	public void Block_waiting_notice_and_lobby_toggles_show_and_hide_through_their_screens()
	{
		Start(true);
		UIManager.BlockScreen(true);
		UIManager.ShowWating();
		UIManager.ShowGameNotice(new GameNoticeInfo());
		Assert.True(UI.block.IsVisible() && UI.waiting.IsVisible() && UI.gmNotice.IsVisible());
		UIManager.BlockScreen(false);
		UIManager.HideWating();
		Assert.False(UI.block.IsVisible() || UI.waiting.IsVisible());
		UI.gmNotice.GetComponent<UIGameNotice>().OnButton_Exit();
		Assert.False(UI.gmNotice.IsVisible());

		// Before the lobby is loaded its gameObject is null, and RefreshLobbyToggle is called
		// anyway. After LoadAsync the toggle button's isEnabled follows the argument.
		UIManager.RefreshLobbyToggle(false);
		Assert.True(UI.lobby.gameObject == null);
		UI.lobby.LoadAsync();
		UIManager.RefreshLobbyToggle(false);
		Assert.False(UI.lobby.GetComponent<UI_Lobby>().goToggles.GetComponent<UIButton>().isEnabled);
		UIManager.RefreshLobbyToggle(true);
		Assert.True(UI.lobby.GetComponent<UI_Lobby>().goToggles.GetComponent<UIButton>().isEnabled);
	}

	[Fact]
	public void Scene_change_hides_content_screens_and_reset_clears_all_screens()
	{
		Start(true);
		Engine.Run(() => UI.loader.IsVisible(), 5f);
		// Showing the lobby also shows the island view.
		UI.lobby.Show();
		Assert.True(UI.islandView.IsVisible());
		UIManager.Verify("keep", null);
		SceneManager.Instance.SetNextScene(typeof(ScenePreset), "preset");
		// One step after the scene is changed, the lobby and island view are hidden, while the
		// loader and the open message box stay up. The preset screen and its Preset state follow
		// within a second.
		Engine.Step();
		Assert.False(UI.lobby.IsVisible() || UI.islandView.IsVisible());
		Assert.True(UI.loader.IsVisible() && UI.msgBox.IsVisible());
		Engine.Run(() => false, 1f);
		Assert.True(UI.preset.IsVisible());
		Assert.Equal(ScenePresetState.Preset, Scene.currentState);

		GameObject old = UI.loader.gameObject;
		UI.Reset();
		// The check follows one Engine.Step after Reset, and by then the old loader object and
		// every screen object compare equal to null. Calling Show afterwards makes the loader
		// visible again.
		Engine.Step();
		Assert.True(old == null && UI.loader.gameObject == null && UI.msgBox.gameObject == null);
		Assert.False(UI.msgBox.IsVisible());
		UI.loader.Show();
		Assert.True(UI.loader.IsVisible());
	}
}
