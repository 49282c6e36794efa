/*
 * Drives the lobby scene end to end on a fixed account. Load boots, fills the account and local
 * info with known values, hooks Map so the lobby scene gets ground, an island and a spawn area,
 * then waits for the lobby to reach Play. The first test checks the pawns, the UI and the applied
 * battle reward; the second taps world points and checks skills, NPC creation and the island
 * popup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using SM = UnityEngine.SceneManagement.SceneManager;
using Xunit;

public class LobbyTests
{
	static UIManager UI { get { return UIManager.Instance; } }
	static List<Pawn> Pawns(Predicate<Pawn> f) { return PawnManager.Instance.pawns.FindAll(f); }
	static GameObject island;

	// The lobby map, as the engine loads its scene.
	static void Map(Scene s, LoadSceneMode m)
	{
		// Other scenes are left untouched, since the handler stays subscribed across every load.
		if (s.name != "lobby")
			return;
		new GameObject("ground") { layer = Defines.layerGround }.AddComponent<BoxCollider2D>().size = new Vector2(40, 40);
		island = new GameObject("island") { tag = "Island", layer = Defines.layerGround };
		island.transform.position = new Vector3(-6, 0, -1);
		island.AddComponent<BoxCollider2D>();
		island.AddComponent<PawnIsland>().island = 2;
		GameObject a = new GameObject("area") { tag = "SpawnArea" };
		a.transform.position = new Vector3(4, 0);
		a.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
	}

	static void Load()
	{
		CoreTests.Boot();
		Engine.Step();
		// Runs the table loader's enumerator to the end in place, instead of as a coroutine.
		for (var e = Tm.LoadAll(); e.MoveNext();) { }
		GameInfo.Reset();
		AccountInfo a = GameInfo.account;
		// With gold 5 and tp 100, the reward set below (gold 10, tp 500) is expected to leave gold
		// 15, tp 600 and tpMax 600.
		a.level = 2; a.gold = 5; a.tp = a.tpMax = 100; a.tierMax = 1;
		a.deckInv.decks.Add(new List<int> { 1, 2, 9 });
		a.deckInv.decks.Add(new List<int> { 2, 3 });
		for (int i = 1; i <= 5; i++)
			a.charInv.slots[i] = new CharSlot { index = i, level = 1 };
		LocalInfo.SetNewChar(4, true);
		LocalInfo.tutorials = false;
		GameInfo.battleResultInfo = new BattleResultInfo { gotResult = true, battleReward = new BattleReward { gold = 10, tp = 500 } };
		GameInfo.gameNoticeInfo = new GameNoticeInfo();
		GameInfo.isNotFirstLogin = false;
		Storage.Instance.Initialize(Path.Combine(Application.persistentDataPath, "none"), "");
		UI.loader.Show();
		// Removing before adding keeps a single subscription of the static handler when several
		// tests call Load.
		SM.sceneLoaded -= Map;
		SM.sceneLoaded += Map;
		SceneManager.Instance.SetNextScene(typeof(SceneLobby), 100);
		Assert.True(Engine.Run(() => SceneManager.Instance.current is SceneLobby && Equals(SceneLobbyState.Play, SceneManager.Instance.current.currentState), 5f));
	}

	[Fact]
	public void Lobby_load_makes_the_pawns_applies_the_result_and_reaches_play()
	{
		Load();
		List<Pawn> users = Pawns(p => p.IsUser());
		Assert.Equal(new[] { 1, 2, 3, 4 }, users.ConvertAll(p => p.pawnInfo.charIndex).ToArray());
		// The spawn area sits at x 4 with width 2, so user pawns land between x 3 and x 5.
		Assert.All(users, p => Assert.InRange(p.position.x, 3f, 5f));
		Assert.Equal(2, SpawnManager.Instance.entities.Count);
		Assert.All(Pawns(p => !p.IsUser()), p => Assert.True(p.tblChar.Npc));
		Assert.True(UI.lobby.IsVisible() && UI.islandView.IsVisible() && UI.gmNotice.IsVisible() && GameInfo.isNotFirstLogin);
		Assert.False(UI.loader.IsVisible());
		Assert.Equal(1f, UI.loader.GetComponent<UILoader>().sprProgress.fillAmount);
		Assert.True(GameInfo.account.gold == 15 && GameInfo.account.tp == 600 && GameInfo.account.tpMax == 600);
		Assert.Equal(DateTime.Now.Date, LocalInfo.tierPackageDayTime.Date);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Lobby_taps_open_islands_start_skills_and_make_npcs()
	{
		Load();
		UI_Lobby lobby = UI.lobby.GetComponent<UI_Lobby>();
		Pawn c = Pawns(p => p.IsUser() && p.tblChar.Index == 2)[0];
		c.transform.position = new Vector3(0, -3);
		Func<Vector3, int> npcsAt = w => Pawns(p => !p.IsUser() && p.position == w).Count;
		// A tap converts the world point to screen space, flags whether it lands on UI, and steps
		// one frame for the input to take effect.
		Action<Vector3, bool> tap = (w, ui) => { Engine.Tap(Camera.main.WorldToScreenPoint(w), ui); Engine.Step(); };

		Vector3 g = new Vector3(0, 3), i = island.transform.position;
		// Tapping the user pawn of index 2 starts its stealth skill and opens the skill info
		// panel.
		tap(c.position, false);
		Assert.True(c.HasBuff(AffectType.Stealth) && c.alpha == 0.3f && lobby.goSkillInfo.activeSelf);
		// A tap on UI makes no NPC at g; the same tap on the world makes one and closes both tips;
		// a tap at g/2 = (0, 1.5) makes none.
		tap(g, true);
		Assert.Equal(0, npcsAt(g));
		tap(g, false);
		Assert.Equal(1, npcsAt(g));
		Assert.False(lobby.goSkillInfo.activeSelf || lobby.goLvTip.activeSelf);
		tap(g / 2, false);
		Assert.Equal(0, npcsAt(g / 2));

		tap(i, false);
		Assert.True(UI.islandInfo.IsVisible());
		Assert.Equal(PawnIslandFsmState.Open, island.GetComponent<PawnIsland>().currentState);
		Engine.Run(() => false, 0.6f);
		tap(c.position, false);
		Assert.Equal(0, npcsAt(c.position));
		UI.islandInfo.Hide();
		// With the popup hidden and touchIsland cleared, a further island tap is expected not to
		// reopen it.
		lobby.touchIsland = false;
		tap(i, false);
		Assert.False(UI.islandInfo.IsVisible());
		Assert.Empty(Engine.errors);
	}
}
