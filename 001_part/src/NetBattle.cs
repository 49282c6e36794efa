using System;
using System.Collections.Generic;
using BestHTTP.WebSocket;
using Newtonsoft.Json.Linq;

// battle server: enter on open, ready, the start, moves, exit and the result
public class NetBattle : SyriRelNetBase<NetBattle>
{
	protected override void RegistDispatcher()
	{
		base.RegistDispatcher();
		PushProtocol(NetProtocol.BattleEnter, Recv_BattleEnter);
		PushProtocol(NetProtocol.BattleReady, Recv_BattleReady);
		PushProtocol(NetProtocol.BattleStart, Recv_BattleStart);
		PushProtocol(NetProtocol.BattleExit, Recv_BattleExit);
		PushProtocol(NetProtocol.BattleResult, Recv_BattleResult);
	}

	protected override void OnOpen(WebSocket ws)
	{
		base.OnOpen(ws);
		BeginPing();
		Send_BattleEnter();
	}

	protected override void OnClosed(WebSocket ws, UInt16 code, string message)
	{
		if (this.ws != null && ws != this.ws)
			return;
		if (!disconnectReserved)
			ShowCloseMsgAndGoToFirst();
	}

	protected override void OnError(WebSocket ws, Exception ex)
	{
		if (this.ws != null && ws != this.ws)
			return;
		if (!disconnectReserved)
			ShowCloseMsgAndGoToFirst();
	}

	// [account id, nick, battle mode]
	public void Send_BattleEnter()
	{
		if (!BeginPacket()) return;
		PushPacket(GameInfo.account._id);
		PushPacket(GameInfo.account.nick);
		PushPacket(GameInfo.battleInfo.battleMode);
		EndPacket(NetProtocol.BattleEnter, true);
	}

	// [result, mode, state, begin time, sid, position, angle, initial buffs, team, user infos]; an earlier result is cleared
	void Recv_BattleEnter(string bodyString)
	{
		EndBlock();
		List<object> body = DeserializeObjectToList(bodyString);
		if (!IsResultSuccess(ToInt32(body[0]), "T_ERROR_UNKNOWN")) return;
		BattleInfo info = GameInfo.battleInfo = new BattleInfo();
		info.battleMode = ToInt32(body[1]);
		info.battleState = (BattleState)ToInt32(body[2]);
		info.beginTime = ToDateTime(body[3]);
		info.sid = ToString(body[4]);
		info.initialPos = ToPos(((JArray)body[5]).ToObject<List<object>>());
		info.initialAngle = ToSingle(body[6]);
		info.initialBuffs = ((JArray)body[7]).ToObject<List<object>>();
		info.team = ToInt32(body[8]);
		info.userInfos = ((JArray)body[9]).ToObject<List<UserInfoRecord>>();
		GameInfo.battleResultInfo = new BattleResultInfo();
	}

	public void Send_BattleReady()
	{
		if (!BeginPacket()) return;
		EndPacket(NetProtocol.BattleReady, false);
	}

	void Recv_BattleReady(string bodyString)
	{
		Pawn player = TSingleton<PawnManager>.Instance.player;
		if (IsResultSuccess(ToInt32(DeserializeObjectToList(bodyString)[0]), "T_ERROR_UNKNOWN") && player != null)
			player.battleReady = true;
	}

	void Recv_BattleStart(string bodyString)
	{
		GameInfo.battleInfo.battleState = BattleState.Running;
		SyriRelSingleton<SceneManager>.Instance.SetNextScene(typeof(SceneGame), GameInfo.battleInfo.battleMode);
	}

	// [sid, position, target]
	public void Send_Move(Pawn pawn)
	{
		if (!BeginPacket()) return;
		PushPacket(pawn.sid);
		PushPacket(pawn.position);
		PushPacket(pawn.pawnMove.target);
		EndPacket(NetProtocol.Move, false);
	}

	public void Send_BattleExit()
	{
		if (!BeginPacket()) return;
		EndPacket(NetProtocol.BattleExit, true);
	}

	void Recv_BattleExit(string bodyString)
	{
		EndBlock();
		if (!IsResultSuccess(ToInt32(DeserializeObjectToList(bodyString)[0]), "T_ERROR_UNKNOWN")) return;
		Leave();
		SyriRelSingleton<SceneManager>.Instance.GotoLobby(false);
	}

	// [result, user infos with their scores, battle reward]
	void Recv_BattleResult(string bodyString)
	{
		List<object> body = DeserializeObjectToList(bodyString);
		GameInfo.battleInfo.userInfos = ((JArray)body[1]).ToObject<List<UserInfoRecord>>();
		GameInfo.battleResultInfo = new BattleResultInfo { gotResult = true, battleReward = ((JObject)body[2]).ToObject<BattleReward>(), battleResult = new BattleResult(), stageClearReward = new StageClearReward() };
		if (GameInfo.battleInfo.battleMode == (int)BattleMode.First)
			LocalInfo.tutorials = false;
		Leave();
		TSingleton<UIManager>.Instance.battleResult_ver2.Show();
	}

	// the battle is over for this user: its connection closes without the disconnect message
	void Leave()
	{
		disconnectReserved = true;
		Close();
	}
}
