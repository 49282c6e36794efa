/*
 * Holds one UIHandle per screen as public fields and finds them all by reflection to hide or
 * destroy them together. Every screen hangs under one root object, made on first use and kept
 * across scene loads. The static helpers work through the Instance's handles: Fade shows the fade
 * screen at zero alpha before fading, the message box helpers show the box and then set it up, and
 * the block and waiting helpers show or hide their screens.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The screens (one UIHandle each) and the static helpers that work through them.
public class UIManager : TSingleton<UIManager>
{
	public UIHandle preset = new UIHandle("UIPreset", typeof(UIBase));
	public UIHandle intro = new UIHandle("UIIntro", typeof(UIBase));
	public UIHandle agree = new UIHandle("UIAgree", typeof(UIAgree));
	/// <summary>
	/// Passing false keeps the loader, message box, fade, block, waiting and battle waiting screens
	/// out of HideContentsUI.
	/// </summary>
	public UIHandle loader = new UIHandle("UILoader", typeof(UILoader), false);
	public UIHandle nickName = new UIHandle("UINickName", typeof(UIBase));
	public UIHandle gmNotice = new UIHandle("UIGameNotice", typeof(UIGameNotice));
	public UIHandle msgBox = new UIHandle("UIMsgBox", typeof(UIMsgBox), false);
	public UIHandle fade = new UIHandle("UIFade", typeof(UIFade), false);
	public UIHandle block = new UIHandle("UIBlock", typeof(UIBlock), false);
	public UIHandle waiting = new UIHandle("UIWaiting", typeof(UIBase), false);
	public UIHandle battleWaiting = new UIHandle("UIBattleWaiting", typeof(UIBattleWaiting), false);
	public UIHandle arena = new UIHandle("UIArena", typeof(UIBase));
	public UIHandle battle = new UIHandle("UIBattle", typeof(UIBattle));
	public UIHandle revival = new UIHandle("UIRevival", typeof(UIBase));
	public UIHandle stage = new UIHandle("UIStage", typeof(UIBase));
	public UIHandle battleResult_ver2 = new UIHandle("UIBattleResult_ver2", typeof(UIBattleResult_ver2));
	public UIHandle result = new UIHandle("UIResult", typeof(UIBase));
	public UIHandle tutorials = new UIHandle("UITutorials", typeof(UITutorials));
	public UIHandle option = new UIHandle("UIOption", typeof(UIBase));
	public UIHandle store = new UIHandle("UIStore", typeof(UIBase));
	public UIHandle clan = new UIHandle("UIClan", typeof(UIBase));
	public UIHandle reward = new UIHandle("UIReward", typeof(UIBase));
	public UIHandle reinforce = new UIHandle("UIReinforce", typeof(UIBase));
	public UIHandle charBook = new UIHandle("UICharBook", typeof(UICharBook));
	public UIHandle accountLevelUp = new UIHandle("UIAccountLevelUp", typeof(UIBase));
	public UIHandle popupChest = new UIHandle("UIPopupChest", typeof(UIBase));
	public UIHandle charSell = new UIHandle("UICharSell", typeof(UIBase));
	public UIHandle rankList = new UIHandle("UIRankList", typeof(UIBase));
	public UIHandle inventory = new UIHandle("UIInventory", typeof(UIBase));
	public UIHandle islandView = new UIHandle("UIIslandView", typeof(UIBase));
	public UIHandle lobbyBattle = new UIHandle("UILobbyBattle", typeof(UILobbyBattle));
	public UIHandle charInfo = new UIHandle("UICharInfo", typeof(UICharInfo));
	public UIHandle islandInfo = new UIHandle("UIIslandInfo", typeof(UIBase));
	public UIHandle lobby = new UIHandle("UI_Lobby", typeof(UI_Lobby));

	GameObject _root;

	public GameObject root
	{
		get
		{
			// Unity's null check is also true for a destroyed root, so the root is made again.
			if (_root == null)
			{
				_root = new GameObject("UIRoot");
				UnityEngine.Object.DontDestroyOnLoad(_root);
			}
			return _root;
		}
	}

	List<UIHandle> Handles()
	{
		List<UIHandle> list = new List<UIHandle>();
		// Every public field of type UIHandle is included, so declaring a new screen field is
		// enough to add it to the bulk hide and destroy.
		foreach (FieldInfo f in GetType().GetFields())
			if (f.FieldType == typeof(UIHandle))
				list.Add((UIHandle)f.GetValue(this));
		return list;
	}

	public void HideContentsUI()
	{
		foreach (UIHandle h in Handles())
			if (h.content)
				h.Hide();
	}

	/// <summary>
	/// Each handle stays usable after this, since its next show loads the prefab again.
	/// </summary>
	public void Reset()
	{
		foreach (UIHandle h in Handles())
			h.Destroy();
	}

	// Out darkens the screen (panel alpha to 1), In clears it and then hides the fade screen.
	public static void Fade(FadeType type, float time, Action onDone = null)
	{
		UIHandle h = Instance.fade;
		if (h.IsVisible() == false)
		{
			h.Show();
			h.GetComponent<UIFade>().uiPanel.alpha = 0f;
		}
		h.GetComponent<UIFade>().Play(type == FadeType.Out ? 1f : 0f, time, onDone);
	}

	public static void ShowMsgBox(MsgBoxType type, string text, Action onOk, bool closeOnOk)
	{
		// The box type reaches UIMsgBox.OnShow as its custom value; Set gets 0 seconds here, where
		// the disconnect message passes its countdown.
		Instance.msgBox.Show(type);
		Instance.msgBox.GetComponent<UIMsgBox>().Set(text, onOk, closeOnOk, 0f);
	}

	public static void Verify(string text, Action onOk, bool closeOnOk = true)
	{
		// Verify boxes close on OK unless the caller says otherwise.
		ShowMsgBox(MsgBoxType.Verify, text, onOk, closeOnOk);
	}

	public static void ShowMsgDisconnected(string text, int seconds, Action onDone)
	{
		UIMsgBox box = Instance.msgBox.GetComponent<UIMsgBox>();
		// another connection lost while the message counts down is called back when it ends
		if (Instance.msgBox.IsVisible() && box.counting)
		{
			box.onOk += onDone;
			return;
		}
		// Show runs before Set so that the box is loaded and active when it is set.
		Instance.msgBox.Show();
		box.Set(text, onDone, true, seconds);
	}

	public static void BlockScreen(bool block)
	{
		if (block)
			Instance.block.Show();
		else
			Instance.block.Hide();
	}

	public static void ShowWating()
	{
		Instance.waiting.Show();
	}

	public static void HideWating()
	{
		Instance.waiting.Hide();
	}

	public static void ShowGameNotice(GameNoticeInfo info)
	{
		// The notice reaches UIGameNotice.OnShow as its custom value.
		Instance.gmNotice.Show(info);
	}

	public static void RefreshLobbyToggle(bool on)
	{
		// Only a lobby screen that was already loaded is refreshed, since GetComponent would
		// otherwise load it.
		if (Instance.lobby.gameObject != null)
			Instance.lobby.GetComponent<UI_Lobby>().RefreshToggle(on);
	}
}
