/*
 * Talks to the lobby server: when the connection opens, it starts pings and logs in, and
 * afterwards it handles score rewards and battle joins. A login answer fills the account, the
 * server time, the stored account id and the notice, then hands its result to the loader scene and
 * lets it continue. A join answer connects to the battle server, whose own open sends the enter
 * message. Each request here passes true to EndPacket, and each answer calls EndBlock first, so
 * the block ends even when the result is a failure.
 */
using System;
using System.Collections.Generic;
using BestHTTP.WebSocket;
using Newtonsoft.Json.Linq;

// lobby server: login, rewards and the way into a battle
public class NetLobby : SyriRelNetBase<NetLobby>
{
	/// <summary>
	/// Holds only one pending callback: a second request sent before the answer arrives replaces
	/// it.
	/// </summary>
	Action scoreRewardCallback;

	protected override void RegistDispatcher()
	{
		base.RegistDispatcher();
		PushProtocol(NetProtocol.Login, Recv_Login);
		PushProtocol(NetProtocol.ScoreReward, Recv_ScoreReward);
		PushProtocol(NetProtocol.BattleJoin, Recv_BattleJoin);
	}

	protected override void OnOpen(WebSocket ws)
	{
		base.OnOpen(ws);
		BeginPing();
		Send_Login();
	}

	protected override void OnClosed(WebSocket ws, UInt16 code, string message)
	{
		OnConnectionLost(ws);
	}

	protected override void OnError(WebSocket ws, Exception ex)
	{
		OnConnectionLost(ws);
	}

	// [stored account id or "", login type, platform id or ""]
	public void Send_Login()
	{
		if (!BeginPacket()) return;
		LoginType type = LocalInfo.loginType;
		PushPacket(LocalInfo.accountId);
		PushPacket((int)type);
		// Guests send an empty platform id; any other login type signs in through the platform
		// manager, which makes the id.
		PushPacket(type == LoginType.Guest ? "" : SyriRelSingleton<MnPlatformManager>.Instance.Login(type));
		EndPacket(NetProtocol.Login, true);
	}

	// [result, account, server time, created, game notice or null]
	void Recv_Login(string bodyString)
	{
		EndBlock();
		List<object> body = DeserializeObjectToList(bodyString);
		if (!IsResultSuccess(ToInt32(body[0]), "T_ERROR_UNKNOWN")) return;

		GameInfo.account = ((JObject)body[1]).ToObject<AccountInfo>();
		GameInfo.server.SetServerTime(ToDateTime(body[2]));
		// Stores the id the server gave, so the next login sends it back.
		LocalInfo.accountId = GameInfo.account._id;
		JObject notice = body[4] as JObject;
		GameInfo.gameNoticeInfo = notice != null ? notice.ToObject<GameNoticeInfo>() : null;

		SceneLoader loader = SyriRelSingleton<SceneManager>.Instance.GetScene<SceneLoader>();
		loader.accountLoginResult = new AccountLoginResult { accountId = GameInfo.account._id, created = ToBoolean(body[3]), loginType = LocalInfo.loginType };
		// The loader is found as a scene, so a login answer has to arrive while that scene exists.
		loader.TryLoading();
	}

	// [score index, bonus gold, reward characters]
	public void Send_ScoreReward(int scoreIndex, int bonusGold, List<int> rewardChars, Action callback)
	{
		if (!BeginPacket()) return;
		scoreRewardCallback = callback;
		PushPacket(scoreIndex);
		PushPacket(bonusGold);
		PushPacket(rewardChars);
		EndPacket(NetProtocol.ScoreReward, true);
	}

	// [result, gold, the reward characters' slots]
	void Recv_ScoreReward(string bodyString)
	{
		EndBlock();
		List<object> body = DeserializeObjectToList(bodyString);
		if (!IsResultSuccess(ToInt32(body[0]), "T_ERROR_UNKNOWN")) return;

		// Applies the returned slots, marking characters the account did not hold as new, then
		// runs the callback that Send_ScoreReward stored.
		GameInfo.account.charInv.SetSlots(((JArray)body[2]).ToObject<List<CharSlot>>());
		scoreRewardCallback();
	}

	// [battle mode]
	public void Send_BattleJoin(int battleMode)
	{
		if (!BeginPacket()) return;
		PushPacket(battleMode);
		EndPacket(NetProtocol.BattleJoin, true);
	}

	// [result, battle server host, port]: the battle connection enters on open
	void Recv_BattleJoin(string bodyString)
	{
		EndBlock();
		List<object> body = DeserializeObjectToList(bodyString);
		if (!IsResultSuccess(ToInt32(body[0]), "T_ERROR_UNKNOWN")) return;
		// Port and host come from the answer; the 0 is passed on to Connect as given.
		SyriRelNetBase<NetBattle>.Instance.Connect(ToString(body[1]), ToInt32(body[2]), 0);
	}
}
