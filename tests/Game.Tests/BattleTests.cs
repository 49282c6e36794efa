/*
 * End-to-end battle tests that drive the game client against a local GameServer in the headless
 * engine; xUnit builds a fresh instance for each test, so the constructor starts a server, boots
 * the client and logs in as a guest, and Dispose closes both network connections and stops the
 * server. Join starts a battle from the lobby UI, while Other and Send act as a second user on a
 * raw web socket, logging in and entering battles with encoded packets, and Started drains that
 * socket until the battle start arrives. Each test then advances simulated time with Engine.Run
 * and a predicate, and asserts on scene states, UI labels, pawns, account gold and the absence of
 * engine errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class BattleTests : IDisposable
{
	/// <summary>
	/// The short waiting and play phases let a battle reach its result within the Run limits used
	/// below; some tests raise playSeconds before joining (30 to keep a cancelled battle from
	/// starting soon, 6 for the late entry).
	/// </summary>
	GameServer server = new GameServer { waitSeconds = 2, playSeconds = 2 };

	static UIManager UI { get { return UIManager.Instance; } }
	static SceneBase Scene { get { return SceneManager.Instance.current; } }
	static BattleInfo Info { get { return GameInfo.battleInfo; } }
	/// <summary>
	/// States of different scene types are passed as object and compared with Equals, so one helper
	/// serves loader, lobby and game states; it is false while no scene is current.
	/// </summary>
	static bool In(object state) { return Scene != null && state.Equals(Scene.currentState); }

	// a guest in the lobby of a server stand-in on a free port
	public BattleTests()
	{
		// The server serves files from the www folder beside the test binaries, and Boot starts
		// the client only after the server is listening.
		CoreTests.StartServer(server, Path.Combine(AppContext.BaseDirectory, "www"));
		CoreTests.Boot();
		GameInfo.Reset();
		// These local flags are set before the loader's first Run, so it sees them; the tutorial
		// test sets tutorials back to true itself before joining.
		GameInfo.isNotFirstLogin = false;
		LocalInfo.playAgree = true;
		LocalInfo.tutorials = false;
		Assert.True(Engine.Run(() => In(SceneLoaderState.CreateAccount), 100));
		Host.Press("UILoader", "OnGuest", null);
		Assert.True(Engine.Run(() => In(SceneLobbyState.Play), 100), Host.Screen());
	}

	public void Dispose()
	{
		SyriRelNetBase<NetLobby>.Instance.disconnectReserved = SyriRelNetBase<NetBattle>.Instance.disconnectReserved = true;
		SyriRelNetBase<NetLobby>.Instance.Close();
		SyriRelNetBase<NetBattle>.Instance.Close();
		server.Stop();
	}

	/// <summary>
	/// GoGame shows the waiting screen at once, which is checked before any step, and the battle
	/// counts as joined only when the server has given this client a session id.
	/// </summary>
	static void Join(BattleMode mode)
	{
		UI.lobbyBattle.GetComponent<UILobbyBattle>().GoGame(mode);
		Assert.True(UI.battleWaiting.IsVisible());
		Assert.True(Engine.Run(() => Info.sid != null, 100));
	}

	// another user, on a web socket of its own: a new guest that enters the mode's battle as "Other"
	static ClientWebSocket Other(BattleMode mode)
	{
		ClientWebSocket ws = new ClientWebSocket();
		ws.ConnectAsync(new Uri("ws://localhost:" + Defines.port + "/"), CancellationToken.None).Wait();
		// The login body is an empty id, 1 and an empty string; only the first frame is read back,
		// and the new account's _id is element 1 of its decoded JSON array.
		Send(ws, NetProtocol.Login, "", 1, "");
		byte[] buf = new byte[8192];
		int n = ws.ReceiveAsync(buf, CancellationToken.None).Result.Count;
		// The entry carries the nick "Other", and the id it sends makes the server treat this
		// socket as a separate user in the same mode.
		Send(ws, NetProtocol.BattleEnter, ((JObject)GameServer.Decode(new AsyncNet.Packet(buf[..n]))[1])["_id"], "Other", mode);
		return ws;
	}

	// waits until the other user's battle has started
	static void Started(ClientWebSocket ws)
	{
		byte[] buf = new byte[8192];
		// Every packet that is not BattleStart is discarded, so later reads on this socket begin
		// after the start.
		while (new AsyncNet.Packet(buf[..ws.ReceiveAsync(buf, CancellationToken.None).Result.Count]).protocol != (short)NetProtocol.BattleStart) { }
	}

	static void Send(ClientWebSocket ws, NetProtocol protocol, params object[] body)
	{
		// The params become one JSON array, for example Send(ws, Move, "u0", [0,0], [300,400])
		// sends ["u0",[0,0],[300,400]], and Encode adds the protocol to form one binary message.
		ws.SendAsync(GameServer.Encode(protocol, JsonConvert.SerializeObject(body)), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
	}

	[Fact]
	public void A_battle_goes_from_the_lobby_through_waiting_and_play_to_the_result_and_back_with_the_reward_once()
	{
		// Gold and tp are read before the battle so later checks compare deltas rather than
		// absolute values.
		int gold = GameInfo.account.gold, tp = GameInfo.account.tp;
		UIGameNotice n = UI.gmNotice.GetComponent<UIGameNotice>();
		Assert.True(UI.gmNotice.IsVisible() && n.lblTitle.text == "Notice" && n.lblText.text == "Welcome to the server stand-in.");
		UI.gmNotice.Hide();
		// gotResult is set true first, so the assert after Join proves that joining clears the
		// previous result.
		GameInfo.battleResultInfo.gotResult = true;
		Join(BattleMode.Solo);
		Assert.False(GameInfo.battleResultInfo.gotResult);
		// Solo appears as battle mode 2, and the first user in a battle is given sid "u0" on team
		// 1.
		Assert.True(Info.battleMode == 2 && Info.battleState == BattleState.Waiting && Info.sid == "u0" && Info.team == 1);
		Assert.True(Info.initialPos == Vector3.zero && Info.initialAngle == 0f && (Info.beginTime - GameInfo.server.ServerNow).TotalSeconds > 1);
		Assert.Empty(Info.initialBuffs);
		// A buff list is injected while waiting; after the player pawn appears the list is
		// asserted null, showing it was consumed.
		Info.initialBuffs = new List<object> { 5L };
		Assert.Equal(GameInfo.account._id, Info.userInfos[0]._id);
		UIBattleWaiting w = UI.battleWaiting.GetComponent<UIBattleWaiting>();
		Engine.Step();
		Assert.Equal(new[] { "Solo", Tm.Text("T_MODE_SOLO_DESC") }, new[] { w.lblTitle.text, w.lblDesc.text });
		// With waitSeconds at 2 the countdown reads 2s or 1s, depending on how much of the wait
		// has passed by this step.
		Assert.Matches("^Starting in [12]s$", w.lblWaiting.text);
		Assert.NotNull(w.texBackground.mainTexture);
		Assert.True(w.btnWaitingCancel.isEnabled);

		Assert.True(Engine.Run(() => PawnManager.Instance.player != null, 300));
		Assert.True(Scene is SceneGame && Info.battleState == BattleState.Running);
		Pawn p = PawnManager.Instance.player;
		Assert.True(p.mine && p.sid == "u0" && p.HasBuff(AffectType.Peace) && Info.initialBuffs == null);
		Assert.True(Engine.Run(() => In(SceneGameState.Play), 300), Host.Screen());
		Assert.True(p.battleReady && Info.doneLoading && !UI.battleWaiting.IsVisible());
		Assert.True(Engine.Run(() => !UI.fade.IsVisible(), 2));
		Assert.Same(p.transform, Camera.main.GetComponent<TraceCamera2D>().target);

		// A tap with the second argument true leaves the pawn standing, while a plain tap at the
		// same point starts a run there.
		Engine.Tap(Camera.main.WorldToScreenPoint(p.position + new Vector3(3, 4)), true);
		Engine.Step();
		Assert.False(p.pawnMove.moving);
		Engine.Tap(Camera.main.WorldToScreenPoint(p.position + new Vector3(3, 4)));
		Engine.Step();
		Assert.True(p.pawnMove.moving && p.pawnMove.speed == p.runSpeed);
		// The target equals the world point (3, 4) because the player starts at initialPos zero.
		Assert.True((p.pawnMove.target - new Vector3(3, 4)).magnitude < 0.01f);

		Assert.True(Engine.Run(() => UI.battleResult_ver2.IsVisible(), 300));
		BattleReward r = GameInfo.battleResultInfo.battleReward;
		Assert.True(GameInfo.battleResultInfo.gotResult && r.sw == 500 && r.gold == 50 && r.tp == 10);
		UIBattleResult_Alone_Team ui = UI.battleResult_ver2.GetComponent<UIBattleResult_ver2>().uiAlone_Team;
		Assert.True(Engine.Run(() => ui.btnConfirm.activeSelf, 100));
		Assert.Equal(new[] { "500", "50", "500", "+ 50" }, new[] { ui.lblScore.text, ui.lblGold.text, ui.lblResult.text, ui.lblBonusGold.text });
		// Half of the gold, 50, is credited while the result screen is up; the other 50 shown as
		// "+ 50" bonus arrives on the return to the lobby, giving +100 and tp +10.
		Assert.Equal(gold + 50, GameInfo.account.gold);
		Assert.False(SyriRelNetBase<NetBattle>.Instance.IsConnected());

		Assert.True(Engine.Run(() => In(SceneLobbyState.Play), 20));
		Assert.True(GameInfo.account.gold == gold + 100 && GameInfo.account.tp == tp + 10 && !UI.gmNotice.IsVisible());
		SceneBase lobby = Scene;
		// Reloading the lobby must not pay the reward again, so the gold stays at +100.
		SceneManager.Instance.GotoLobby();
		Assert.True(Engine.Run(() => Scene != lobby && In(SceneLobbyState.Play), 20));
		Assert.Equal(gold + 100, GameInfo.account.gold);

		// a second battle: a new battle connection, and its result screen counts from 10 again and shows only its own panel
		Join(BattleMode.Survival);
		Assert.True(Engine.Run(() => UI.battleResult_ver2.IsVisible(), 300));
		UIBattleResult_ver2 v = UI.battleResult_ver2.GetComponent<UIBattleResult_ver2>();
		Assert.True(v.lblTimer.text == "10" && v.uiSurvival.gameObject.activeSelf && !v.uiAlone_Team.gameObject.activeSelf);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void A_tap_moves_the_player_into_a_speed_zone_and_out_again()
	{
		Join(BattleMode.Solo);
		Assert.True(Engine.Run(() => In(SceneGameState.Play), 300));
		Pawn p = PawnManager.Instance.player;
		// A 40 by 40 ground collider gives taps something to land on, and the trigger zone two
		// units to the right scales run speed by 0.4.
		new GameObject("ground") { layer = Defines.layerGround }.AddComponent<BoxCollider2D>().size = new Vector2(40, 40);
		GameObject z = new GameObject("zone");
		z.transform.position = p.position + new Vector3(2, 0);
		z.AddComponent<CircleCollider2D>().isTrigger = true;
		z.AddComponent<MapTrigger>().speedRate = 0.4f;
		Func<float, float> tap = x =>
		{
			Engine.Tap(Camera.main.WorldToScreenPoint(p.position + new Vector3(x, 0)));
			Engine.Run(() => false, 1f);
			return p.runSpeed;
		};
		// The base run speed of 3 becomes 3 × 0.4 = 1.2 inside the zone, checked to 3 decimals,
		// and returns to 3 after a tap back out.
		Assert.Equal(1.2f, tap(2), 3);
		Assert.Equal(3f, tap(-2));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void A_survival_result_shows_the_score_rows_bonus_that_the_account_keeps_after_a_new_login()
	{
		int gold = GameInfo.account.gold;
		Join(BattleMode.Survival);
		Assert.True(Engine.Run(() => In(SceneGameState.Play) && !UI.fade.IsVisible(), 300));
		Engine.Tap(Camera.main.WorldToScreenPoint(PawnManager.Instance.player.position + new Vector3(3, 4)));
		Assert.True(Engine.Run(() => UI.battleResult_ver2.IsVisible(), 300));
		UIBattleResult_Survival ui = UI.battleResult_ver2.GetComponent<UIBattleResult_ver2>().uiSurvival;
		Assert.True(Engine.Run(() => ui.btnConfirm.activeSelf, 100));
		// Survival pays a 60 gold bonus with the bonus character shown; gold is +60 on this screen
		// and +120 once back in the lobby.
		Assert.True(ui.lblBonusGold.text == "+ 60" && ui.obj_bonusChar.activeSelf && GameInfo.account.gold == gold + 60);
		Assert.True(Engine.Run(() => In(SceneLobbyState.Play), 20));
		Assert.Equal(gold + 120, GameInfo.account.gold);
		// The lobby connection is closed and the client booted again on the same data path, so the
		// +120 must come back from the server after a new login.
		SyriRelNetBase<NetLobby>.Instance.disconnectReserved = true;
		SyriRelNetBase<NetLobby>.Instance.Close();
		Host.Boot(Application.persistentDataPath);
		Assert.True(Engine.Run(() => In(SceneLobbyState.Play), 100));
		Assert.Equal(gold + 120, GameInfo.account.gold);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Cancel_while_waiting_goes_back_to_the_lobby_and_the_battle_does_not_start()
	{
		server.playSeconds = 30;
		Join(BattleMode.Team);
		UIBattleWaiting w = UI.battleWaiting.GetComponent<UIBattleWaiting>();
		Engine.Step();
		Assert.True(w.btnWaitingCancel.isEnabled);
		Assert.True(Host.Press("UIBattleWaiting", "OnWaitingCancel", null));
		Assert.True(Engine.Run(() => !UI.battleWaiting.IsVisible() && In(SceneLobbyState.Play), 300));
		Assert.False(SyriRelNetBase<NetBattle>.Instance.IsConnected());
		// Run returning false after 150 means the game scene never loaded once the cancel closed
		// the battle connection.
		Assert.False(Engine.Run(() => Scene is SceneGame, 150));
		Join(BattleMode.Team);
		// Joining again must give a fresh waiting state, not a dead entry left over from the
		// cancelled one.
		Assert.True(Info.battleState == BattleState.Waiting && !Info.dead);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Other_users_entering_before_and_after_get_pawns_that_move_as_they_move()
	{
		ClientWebSocket first = Other(BattleMode.Team);
		Join(BattleMode.Team);
		// The first Other enters before this client and gets "u0", this client gets "u1" and the
		// second Other "u2".
		Other(BattleMode.Team);
		Assert.True(Engine.Run(() => In(SceneGameState.Play), 300));
		Pawn o = PawnManager.Instance.pawns.Find(p => p.sid == "u0");
		Assert.True(!o.mine && o.nick == "Other" && o.team == 1 && o.pawnInfo.charIndex == 1 && o.position == Vector3.zero);
		Assert.True(PawnManager.Instance.pawns.Exists(p => p.sid == "u2") && PawnManager.Instance.player.sid == "u1");
		// Positions in the Move packet are in hundredths of a unit: the target [300, 400] becomes
		// (3, 4) on the pawn.
		Send(first, NetProtocol.Move, "u0", new[] { 0, 0 }, new[] { 300, 400 });
		Assert.True(Engine.Run(() => o.pawnMove.moving, 100));
		Assert.True(o.pawnMove.target == new Vector3(3, 4) && o.pawnMove.speed == o.runSpeed);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void A_user_who_cancels_while_waiting_is_not_made_and_a_new_entry_has_its_own_sid()
	{
		ClientWebSocket first = Other(BattleMode.Team);
		Join(BattleMode.Team);
		// The first user exits while waiting, so no pawn is made for "u0" and the next entry takes
		// "u2" rather than reusing it.
		Send(first, NetProtocol.BattleExit);
		Other(BattleMode.Team);
		Assert.True(Engine.Run(() => In(SceneGameState.Play), 300));
		Assert.True(PawnManager.Instance.player.sid == "u1" && PawnManager.Instance.pawns.Exists(p => p.sid == "u2"));
		Assert.False(PawnManager.Instance.pawns.Exists(p => p.sid == "u0"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void A_late_entry_is_dead_waits_for_the_revival_screen_then_plays_without_a_player()
	{
		server.playSeconds = 6;
		// Waiting for the other user's start first makes this Join a late entry in a battle
		// already running.
		Started(Other(BattleMode.Solo));
		Join(BattleMode.Solo);
		Assert.True(Info.dead);
		// While the revival screen reports loading, the game is held in Wait_Dead with no player,
		// and the camera stays at x 0 and z -10; clearing it lets play begin within 3 seconds.
		UI.revival.isLoading = true;
		Assert.True(Engine.Run(() => In(SceneGameState.Wait_Dead) && UI.revival.IsVisible(), 300));
		Assert.False(Engine.Run(() => In(SceneGameState.Play), 3));
		Assert.Null(PawnManager.Instance.player);
		Assert.True(Camera.main.transform.position.x == 0f && Camera.main.transform.position.z == -10f);
		UI.revival.isLoading = false;
		Assert.True(Engine.Run(() => In(SceneGameState.Play), 3));
		Assert.True(Info.doneLoading && Engine.Run(() => UI.battleResult_ver2.IsVisible(), 300));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void A_tutorial_is_its_own_battle_while_another_runs_and_its_result_ends_the_tutorial()
	{
		// The other First battle is already running, yet the tutorial join gets a live player and
		// the touch tutorial text, and its result turns tutorials off.
		Started(Other(BattleMode.First));
		LocalInfo.tutorials = true;
		Join(BattleMode.First);
		Assert.True(Engine.Run(() => In(SceneGameState.Play), 300));
		Assert.True(!Info.dead && PawnManager.Instance.player != null && UI.tutorials.IsVisible());
		Assert.Equal(Tm.Text("T_TUTORIALS_TOUCH"), UI.tutorials.GetComponent<UITutorials>().lblText.text);
		Assert.True(Engine.Run(() => UI.battleResult_ver2.IsVisible(), 300));
		Assert.False(LocalInfo.tutorials);
		Assert.Empty(Engine.errors);
	}

	// the screen by result type, with records made here: team by the teams' weights, quest with no bonus (mode 6)
	[Theory]
	[InlineData(3, 5, 4, "Win")]
	[InlineData(3, 4, 4, "Draw")]
	[InlineData(3, 3, 4, "Lose")]
	[InlineData(6, 3, 4, null)]
	public void The_result_screen_shows_the_records_by_the_modes_result_type(int mode, int myWeight, int otherWeight, string result)
	{
		GameInfo.battleInfo = new BattleInfo { battleMode = mode };
		Info.userInfos.Add(new UserInfoRecord { _id = GameInfo.account._id, score = 300, team = 1, weight = myWeight });
		Info.userInfos.Add(new UserInfoRecord { _id = "other", score = 900, team = 2, weight = otherWeight });
		GameInfo.battleResultInfo = new BattleResultInfo { gotResult = true, battleReward = new BattleReward { gold = 7 } };
		UI.battleResult_ver2.Show();
		UIBattleResult_ver2 v = UI.battleResult_ver2.GetComponent<UIBattleResult_ver2>();
		UIBattleResult_Alone_Team team = v.uiAlone_Team;
		UIBattleResult_Quest quest = v.uiQuest;
		Assert.Equal(new[] { "300", "7", "+ 0" }, mode == 6 ? new[] { quest.lblScore.text, quest.lblGold.text, quest.lblBonusGold.text }
			: new[] { team.lblScore.text, team.lblGold.text, team.lblBonusGold.text });
		Assert.True((mode == 6 ? quest.btnConfirm : team.btnConfirm).activeSelf);
		if (result != null)
			Assert.Equal(result, team.lblResult.text);
		Assert.Empty(Engine.errors);
	}
}
