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
		PushProtocol(NetProtocol.BattleUserEnter, Recv_BattleUserEnter);
		PushProtocol(NetProtocol.BattleUserExit, Recv_BattleUserExit);
		PushProtocol(NetProtocol.Move, Recv_Move);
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
		OnConnectionLost(ws);
	}

	protected override void OnError(WebSocket ws, Exception ex)
	{
		OnConnectionLost(ws);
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

	// [result, mode, state, begin time, sid, position, angle, initial buffs, team, user infos, dead]; an earlier result is cleared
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
		info.userInfos.ForEach(AddOther);
		info.dead = ToBoolean(body[10]);
		GameInfo.battleResultInfo = new BattleResultInfo();
	}

	// [record of a user who enters later]
	void Recv_BattleUserEnter(string bodyString)
	{
		AddOther(((JObject)DeserializeObjectToList(bodyString)[0]).ToObject<UserInfoRecord>());
	}

	// [sid of a user who left the waiting battle]: its pawn is not made, or goes
	void Recv_BattleUserExit(string bodyString)
	{
		string sid = ToString(DeserializeObjectToList(bodyString)[0]);
		GameInfo.battleInfo.makePawnInfos.RemoveAll(m => m.sid == sid);
		Pawn pawn = TSingleton<PawnManager>.Instance.pawns.Find(p => p.sid == sid && !p.mine);
		if (pawn == null) return;
		UnityEngine.Object.Destroy(pawn.fsm.gameObject);
		TSingleton<PawnManager>.Instance.pawns.Remove(pawn);
	}

	// another user's pawn, made by the battle scene (ProcessEnterPawn)
	void AddOther(UserInfoRecord r)
	{
		if (r.sid != GameInfo.battleInfo.sid)
			GameInfo.battleInfo.makePawnInfos.Add(new MakePawnInfo { pawnInfo = new PawnInfo { pawnType = r.pawnType, charIndex = r.charIndex }, sid = r.sid, nick = r.nick, pos = ToPos(r.pos), angle = r.angle, team = r.team });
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

	// [sid, position, target]: another user's pawn moves to the target
	void Recv_Move(string bodyString)
	{
		List<object> body = DeserializeObjectToList(bodyString);
		Pawn pawn = TSingleton<PawnManager>.Instance.pawns.Find(p => p.sid == ToString(body[0]) && !p.mine);
		if (pawn != null)
			pawn.MoveToTarget(ToPos(((JArray)body[2]).ToObject<List<object>>()), pawn.runSpeed);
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

	// [result, user infos with their scores, battle reward, score reward (Survival) or null, its characters' slots];
	// the server has credited the score reward
	void Recv_BattleResult(string bodyString)
	{
		List<object> body = DeserializeObjectToList(bodyString);
		GameInfo.battleInfo.userInfos = ((JArray)body[1]).ToObject<List<UserInfoRecord>>();
		GameInfo.battleResultInfo = new BattleResultInfo { gotResult = true, battleReward = ((JObject)body[2]).ToObject<BattleReward>(), battleResult = new BattleResult(), stageClearReward = new StageClearReward() };
		JObject scoreReward = body[3] as JObject;
		if (scoreReward != null)
		{
			GameInfo.battleResultInfo.ScoreReward = scoreReward.ToObject<ScoreReward>();
			GameInfo.account.gold += GameInfo.battleResultInfo.ScoreReward.gold;
			GameInfo.account.charInv.SetSlots(((JArray)body[4]).ToObject<List<CharSlot>>());
		}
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
