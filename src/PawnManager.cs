/*
 * Builds pawns from their character prefabs, keeps every pawn it made in one list and the local
 * player apart, and holds the spawn areas the scene fills in. Every Create method goes through
 * Make, which loads the character and level rows, instantiates the prefab, adds the behaviour,
 * body, touch circle and hud, and registers the pawn. CreatePlayer then adds the battle identity,
 * team and initial buffs, and CreateOther reuses it for remote users and sets their team. Reset
 * destroys the objects, while ClearRemovedPawn only drops entries whose object is already gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Makes the pawns from their prefabs and keeps them; the map's spawn areas (SceneBase.QuerySpawnArea) place lobby pawns and NPCs.
public class PawnManager : TSingleton<PawnManager>
{
	public Pawn player;
	public List<Pawn> pawns = new List<Pawn>();
	/// <summary>
	/// Refilled by the scene from the objects tagged SpawnArea, after it clears the old list.
	/// </summary>
	public List<BoxCollider2D> spawnAreas = new List<BoxCollider2D>();

	/// <summary>
	/// Destroys each pawn's object through its behaviour component, then forgets every pawn and the
	/// player.
	/// </summary>
	public void Reset()
	{
		foreach (Pawn p in pawns)
			if (p.fsm != null)
				UnityEngine.Object.Destroy(p.fsm.gameObject);
		pawns.Clear();
		player = null;
	}

	/// <summary>
	/// Unity's null check is true for a destroyed component, so this drops pawns whose object is
	/// gone and also clears the player if it was one of them.
	/// </summary>
	public void ClearRemovedPawn()
	{
		pawns.RemoveAll(p => p.fsm == null);
		if (player != null && player.fsm == null)
			player = null;
	}

	/// <summary>
	/// Clears every target that points at the given pawn, so no pawn keeps a reference to it.
	/// </summary>
	public void ResetTarget(Pawn pawn)
	{
		foreach (Pawn p in pawns)
			if (p.targetPawn == pawn)
				p.targetPawn = null;
	}

	// A random point inside a random spawn area (the origin when the map has none).
	public Vector3 SpawnPoint()
	{
		if (spawnAreas.Count == 0)
			return Vector3.zero;
		// The integer Random.Range excludes its maximum, so the index runs from 0 to Count - 1.
		BoxCollider2D a = spawnAreas[UnityEngine.Random.Range(0, spawnAreas.Count)];
		// Each axis takes a uniform fraction in [-0.5, 0.5] of the box size around the offset, and
		// the area's transform turns that into world space; e.g. a box of size 4 by 2 with zero
		// offset gives a local x in [-2, 2] and a y in [-1, 1].
		return a.transform.TransformPoint(new Vector3(a.offset.x + (UnityEngine.Random.value - 0.5f) * a.size.x, a.offset.y + (UnityEngine.Random.value - 0.5f) * a.size.y));
	}

	public void CreateNpc(Vector3 pos, Quaternion rot, int npcId, Action<Pawn> onCompleted = null)
	{
		// NPCs are always made at level 1, take their character row from npcId, and the callback
		// runs at once.
		Pawn p = Make(new PawnInfo { pawnType = PawnType.Npc, charIndex = npcId }, 1, pos, rot);
		if (onCompleted != null)
			onCompleted(p);
	}

	public void CreateLobbyPlayer(CharSlot slot, Action<Pawn> onCompleted)
	{
		// Lobby pawns use the slot's level, a random spawn point and a random facing of 0 to 359
		// whole degrees about the z axis.
		Pawn p = Make(new PawnInfo { pawnType = PawnType.User, charIndex = slot.index }, slot.level, SpawnPoint(), Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0, 360)));
		p.skillSet.InitForLobby(slot);
		if (onCompleted != null)
			onCompleted(p);
	}

	// The battle's pawns: mine is the player; the initial buffs are buff indexes, each put on once.
	public Pawn CreatePlayer(string sid, string nick, Vector3 pos, float angle, PawnInfo pawnInfo, List<object> initialBuffs, bool mine)
	{
		// Only my pawn reads its level from the account's inventory; other pawns, and mine when
		// the slot is missing, fall back to level 1.
		CharSlot slot = mine ? GameInfo.account.charInv.GetCharSlot(pawnInfo.charIndex) : null;
		Pawn p = Make(pawnInfo, slot != null ? slot.level : 1, pos, Quaternion.Euler(0f, 0f, angle));
		p.sid = sid;
		p.nick = nick;
		p.mine = mine;
		if (mine)
		{
			p.team = GameInfo.battleInfo.team;
			player = p;
		}
		if (pawnInfo.pawnType != PawnType.Npc)
			p.skillSet.InitForLobby(slot ?? new CharSlot { index = pawnInfo.charIndex, level = 1 });
		if (initialBuffs != null)
			foreach (object b in initialBuffs)
			{
				TblBuff tblBuff = Tm.GetTblBuff(Convert.ToInt32(b));
				// Each buff expires at the server time now plus its table duration in seconds, and
				// it is added with this pawn's sid.
				p.AddBuff(tblBuff, GameInfo.server.ServerNow.AddSeconds(tblBuff.Duration), sid);
			}
		return p;
	}

	public Pawn CreateOther(MakePawnInfo info)
	{
		// Remote pawns are never mine, so they never become the player; their team comes from the
		// message.
		Pawn p = CreatePlayer(info.sid, info.nick, info.pos, info.angle, info.pawnInfo, info.buffs, false);
		p.team = info.team;
		return p;
	}

	Pawn Make(PawnInfo info, int level, Vector3 pos, Quaternion rot)
	{
		Pawn p = new Pawn();
		p.pawnInfo = info;
		p.tblChar = Tm.GetTblChar(info.charIndex);
		p.tblCharLevelValue = Tm.GetTblCharLevelValue(level);
		// The growth row is row 1 for every character.
		p.parameterBox.tblGrowth = Tm.GetTblGrowth(1);
		// The prefab path is Pawn/pawn_ followed by the character index, e.g. Pawn/pawn_7 for
		// index 7.
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Pawn/pawn_" + info.charIndex, typeof(GameObject)));
		go.transform.position = pos;
		go.transform.rotation = rot;
		// The manager later finds the object, and tells whether it was destroyed, through this
		// behaviour component.
		p.fsm = go.AddComponent<PawnFsm>();
		p.fsm.owner = p;
		go.AddComponent<Rigidbody2D>();
		// The touch circle sits on its own child object so that it can use the touch-collider
		// layer apart from the body.
		GameObject touch = new GameObject("touch");
		touch.layer = Defines.layerTouchCollider;
		Util.AttachTo(go, touch);
		p.touchCollider = touch.AddComponent<CircleCollider2D>();
		p.hud = new GameObject("hud");
		Util.AttachTo(go, p.hud);
		// Stats are computed only after the table rows are set; the pawn is marked ready and
		// registered last.
		p.RefreshStat();
		p.ready = true;
		pawns.Add(p);
		return p;
	}
}
