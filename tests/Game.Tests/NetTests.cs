/*
 * Runs the client against the local GameServer over real sockets: guest login, automatic login on
 * a second boot, packet encoding, result-code errors, the version check, and the two ways a lost
 * connection sends the game back to the intro. xUnit makes a new instance per test, so each test
 * gets a server on a fresh port and a fresh boot. Dispose then closes the lobby connection and
 * stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public class NetTests : IDisposable
{
	GameServer server = new GameServer();

	static UIManager UI { get { return UIManager.Instance; } }
	static SceneBase Scene { get { return SceneManager.Instance.current; } }

	// a fresh start against a server stand-in on a free port
	public NetTests()
	{
		// The served root is a fixed folder reused between tests, hence the overwrite on copy; the
		// platform patch folder is created but nothing is written into it here.
		string root = Path.Combine(Path.GetTempPath(), "nettests-www");
		Directory.CreateDirectory(Path.Combine(root, "patch", Util.GetPlatformName()));
		File.Copy(Path.Combine(AppContext.BaseDirectory, "www", "config.json"), Path.Combine(root, "config.json"), true);
		CoreTests.StartServer(server, root);
		// Every test and the reboot in the login test use the same boot path; PlayerPrefs are
		// cleared afterwards so values saved by an earlier test are gone.
		Host.Boot(Path.Combine(Path.GetTempPath(), "nettests"));
		PlayerPrefs.DeleteAll();
		LocalInfo.playAgree = true;
	}

	// closes what the test left open so that no late close event reaches the next test
	public void Dispose()
	{
		CloseReserved();
		server.Stop();
		// One test lowers the version; restoring it keeps the next test's version check passing.
		Application.version = "1.0.0";
	}

	// steps frames until cond holds or 20 s of real time pass (the network keeps real time)
	static bool Wait(Func<bool> cond)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(20);
		while (!cond() && DateTime.UtcNow < end)
		{
			Engine.Step();
			Thread.Sleep(5);
		}
		// cond is checked once more, so a condition met right at the deadline still counts.
		return cond();
	}

	static void CloseReserved()
	{
		// The flag is set before Close. An unplanned close, such as a dropped connection or an
		// unanswered ping, is what the last two tests expect to bring up the disconnect box and
		// the intro.
		SyriRelNetBase<NetLobby>.Instance.disconnectReserved = true;
		SyriRelNetBase<NetLobby>.Instance.Close();
	}

	static void LogInAsGuest()
	{
		Assert.True(Wait(() => Scene != null && SceneLoaderState.CreateAccount.Equals(Scene.currentState)));
		Host.Press("UILoader", "OnGuest", null);
		Assert.True(Wait(() => Scene is SceneLobby));
	}

	static void AssertBackToFirstScene()
	{
		Assert.True(Wait(() => UI.msgBox.IsVisible()));
		Assert.Equal(Tm.Text("T_UI_DISCONNECTED"), UI.msgBox.GetComponent<UIMsgBox>().lblText.text);
		Assert.True(Wait(() => Scene is SceneIntro));
		Assert.Null(GameInfo.account._id);
	}

	[Fact]
	public void Login_goes_through_front_and_lobby_and_a_second_start_logs_in_by_itself()
	{
		LogInAsGuest();
		AccountInfo a = GameInfo.account;
		Assert.Equal(LocalInfo.accountId, a._id);
		Assert.Equal(1000, a.gold);
		Assert.Equal(new List<int> { 1, 2 }, new List<int>(a.charInv.slots.Keys));
		Assert.Equal(new List<int> { 1, 2 }, a.deckInv.decks[0]);
		Assert.True(Math.Abs((GameInfo.server.ServerNow - DateTime.Now).TotalSeconds) < 2);
		Assert.False(SyriRelNetBase<NetFront>.Instance.IsConnected());
		Assert.True(SyriRelNetBase<NetLobby>.Instance.IsConnected());
		Assert.Null(GameInfo.gameNoticeInfo);

		// Reboots on the same path after a reserved close; the game is expected to reach the lobby
		// with the same account without the guest button being pressed.
		CloseReserved();
		Host.Boot(Path.Combine(Path.GetTempPath(), "nettests"));
		Assert.True(Wait(() => Scene is SceneLobby));
		Assert.Equal(a._id, GameInfo.account._id);
	}

	// header: whole length and protocol, little endian; the body as the protocol's ProtocolInfo says
	[Fact]
	public void A_body_goes_plain_encrypted_or_gzipped_by_protocol()
	{
		byte[] plain = GameServer.Encode(NetProtocol.LobbyAddress, "[1]");
		// The bytes 7,0 are the total length 7 (4 header bytes plus 3 body bytes), and 100,0 is
		// the LobbyAddress number, both 16-bit little endian; the body follows as UTF-8 text.
		Assert.Equal(new byte[] { 7, 0, 100, 0, (byte)'[', (byte)'1', (byte)']' }, plain);
		byte[] encrypted = new AsyncNet.Packet(GameServer.Encode(NetProtocol.ScoreReward, "[1]")).GetBodyBytes();
		Assert.Equal("[1]", System.Text.Encoding.UTF8.GetString(CryptoNet.decrypt(encrypted, Defines.cipherKey, Defines.cipherIV)));
		// Login bodies are gzipped before encryption, so after decrypting they start with the gzip
		// magic bytes 1f 8b; Decode undoes both steps and yields the JSON number 1 as a long.
		byte[] gzipped = CryptoNet.decrypt(new AsyncNet.Packet(GameServer.Encode(NetProtocol.Login, "[1]")).GetBodyBytes(), Defines.cipherKey, Defines.cipherIV);
		Assert.Equal(new byte[] { 0x1f, 0x8b }, gzipped[0..2]);
		Assert.Equal(new List<object> { 1L }, GameServer.Decode(new AsyncNet.Packet(GameServer.Encode(NetProtocol.Login, "[1]"))));
	}

	[Fact]
	public void Score_reward_adds_characters_and_a_refused_one_shows_the_error()
	{
		LogInAsGuest();
		bool called = false;
		// The guest starts with slots 1 and 2, so adding characters 3 and 1 gives slot 3 a count
		// of 1 and slot 1 a count of 2, and only 3 is marked new.
		SyriRelNetBase<NetLobby>.Instance.Send_ScoreReward(2, 100, new List<int> { 3, 1 }, () => called = true);
		Assert.True(Wait(() => called));
		Assert.Equal(1, GameInfo.account.charInv.GetCharSlot(3).count);
		Assert.Equal(2, GameInfo.account.charInv.GetCharSlot(1).count);
		Assert.True(LocalInfo.IsNewChar(3) && !LocalInfo.IsNewChar(1));
		SceneManager.Instance.GotoLobby();
		Assert.True(Wait(() => PawnManager.Instance.pawns.Exists(p => p.pawnInfo.charIndex == 3)));

		called = false;
		SyriRelNetBase<NetLobby>.Instance.Send_ScoreReward(2, 5000, new List<int>(), () => called = true);
		Assert.True(Wait(() => UI.msgBox.IsVisible()));
		Assert.Equal(Tm.Text("T_ERROR_BAD_REQUEST"), UI.msgBox.GetComponent<UIMsgBox>().lblText.text);
		Assert.False(called);
	}

	[Fact]
	public void An_unknown_result_code_shows_the_default_text_with_the_code()
	{
		Assert.True(Wait(() => Scene != null && SceneLoaderState.CreateAccount.Equals(Scene.currentState)));
		// 77 has no entry in NetErrors, so the given default text is shown, formatted with the
		// code.
		Assert.False(SyriRelNetBase<NetLobby>.Instance.IsResultSuccess(77, "T_ERROR_UNKNOWN"));
		Assert.Equal(string.Format(Tm.Text("T_ERROR_UNKNOWN"), 77), UI.msgBox.GetComponent<UIMsgBox>().lblText.text);
		Assert.Null(NetErrors.GetErrorMsgInfo(77));
	}

	[Fact]
	public void Another_app_version_asks_for_the_update_and_opens_the_market()
	{
		Application.version = "0.9.0";
		Assert.True(Wait(() => UI.msgBox.IsVisible()));
		Assert.Equal(Tm.Text("T_UI_GOTO_MARKET_FOR_UPDATE"), UI.msgBox.GetComponent<UIMsgBox>().lblText.text);
		Assert.True(Host.Press("UIMsgBox", "OnOk", null));
		Assert.True(Application.isQuitting);
		Assert.Equal(Defines.marketUrl, Application.lastOpenedURL);
		Assert.True(SceneLoaderState.Patch.Equals(Scene.currentState));
	}

	[Fact]
	public void An_unanswered_ping_closes_the_connection_and_goes_back_to_the_first_scene()
	{
		LogInAsGuest();
		NetLobby lobby = SyriRelNetBase<NetLobby>.Instance;
		lobby.StopPing();
		// Ping is restarted so the 0.2 s interval takes effect; waiting for a measured ping shows
		// the loop runs before the server goes deaf.
		lobby.pingIntervalSec = 0.2f;
		lobby.BeginPing();
		Assert.True(Wait(() => lobby.ping > 0));
		server.deaf = true;
		// The loop allows up to 40 frames 40 ms apart, about 1.6 s, for the missed pings to close
		// the connection.
		for (int i = 0; i < 40 && lobby.IsConnected(); i++)
		{
			Engine.Step();
			Thread.Sleep(40);
		}
		Assert.False(lobby.IsConnected());
		AssertBackToFirstScene();
	}

	[Fact]
	public void A_dropped_connection_goes_back_to_the_first_scene()
	{
		LogInAsGuest();
		server.Stop();
		AssertBackToFirstScene();
	}
}
