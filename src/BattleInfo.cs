/*
 * Battle state that the battle server's enter answer fills, with the other users' pawns still to
 * be made; a later result answer replaces userInfos with the scored records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleInfo
{
	public int battleMode;
	public BattleState battleState;
	public DateTime beginTime;
	public List<UserInfoRecord> userInfos = new List<UserInfoRecord>();
	public List<MakePawnInfo> makePawnInfos = new List<MakePawnInfo>();
	public Dictionary<string, int> weightStackDamage = new Dictionary<string, int>();
	public int QuestOrder;
	public int team;
	public string sid;
	public Vector3 initialPos;
	public float initialAngle;
	public List<object> initialBuffs;
	public bool dead;
	public bool doneLoading;
	public float CameraSmooth;

	public TblBattleMode tblBattleMode
	{
		// Looks the mode's table row up on every read, so it follows battleMode.
		get { return Tm.GetTblBattleMode(battleMode); }
	}

	// a dead entry is offered the revival screen
	public bool CanRevive()
	{
		return dead;
	}

	public void SetWeightStackDamege(string id, int damage)
	{
		// Sets rather than adds: a second damage for the same id replaces the first.
		weightStackDamage[id] = damage;
	}
}
