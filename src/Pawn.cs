using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// A pawn in the lobby or a battle; its object carries the PawnFsm, its touch collider is a child.
public class Pawn
{
	public PawnFsm fsm;
	public PawnMove pawnMove = new PawnMove();
	public PawnParameterBox parameterBox = new PawnParameterBox();
	public SkillSet skillSet = new SkillSet();
	public PawnInfo pawnInfo;
	public TblChar tblChar;
	public TblCharLevelValue tblCharLevelValue;
	public Collider2D touchCollider;
	public GameObject hud;
	public Pawn targetPawn;
	public string sid, nick;
	public int team;
	public bool mine, serverObject, ready, battleReady, hiding;
	public float runSpeed, alpha = 1f, animationSpeed = 1f;
	Dictionary<AffectType, BuffEntity> buffs = new Dictionary<AffectType, BuffEntity>();

	public Transform transform { get { return fsm.transform; } }
	public Vector3 position { get { return transform.position; } }
	public Quaternion rotation { get { return transform.rotation; } }

	public bool IsMine()
	{
		return mine;
	}

	public bool IsMyOwn()
	{
		return mine;
	}

	public bool IsUser()
	{
		return pawnInfo.pawnType == PawnType.User;
	}

	public bool IsAI()
	{
		return pawnInfo.pawnType == PawnType.AI;
	}

	// Team 0 is a battle without teams: every other pawn is an enemy.
	public bool IsEnemy(int team)
	{
		return team == 0 || this.team != team;
	}

	public void SetRunSpeedRate(float rate)
	{
		parameterBox.runSpeedRate = rate;
		RefreshStat();
	}

	// A zone's rate scales the speed; 0 is no zone.
	public void RefreshStat()
	{
		runSpeed = tblChar.Speed * (parameterBox.runSpeedRate != 0f ? parameterBox.runSpeedRate : 1f);
	}

	// Turns the pawn's up toward the point and moves there over frames; an unforced move leaves a forced one alone.
	public void MoveToTarget(Vector3 pos, float speed, bool forced = false)
	{
		if (pawnMove.moving && pawnMove.forced && !forced)
			return;
		Vector3 d = pos - position;
		if (d.sqrMagnitude > 0f)
			transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(-d.x, d.y) * Mathf.Rad2Deg);
		pawnMove.Begin(pos, speed, forced);
		if (fsm.currentState == PawnFsmState.Idle)
			SetCurrentState(PawnFsmState.Move);
	}

	public void StopMoving(bool force = false, bool idle = false)
	{
		if (pawnMove.forced && !force)
			return;
		pawnMove.moving = pawnMove.forced = false;
		if (idle || fsm.currentState == PawnFsmState.Move)
			SetCurrentState(PawnFsmState.Idle);
	}

	public bool CanHide()
	{
		return pawnInfo.pawnType != PawnType.Npc;
	}

	public void SetHiding(bool hide)
	{
		hiding = hide;
		if (!HasBuff(AffectType.Stealth))
			SetAlpha(hide ? 0.5f : 1f);
	}

	public void SetAlpha(float alpha)
	{
		this.alpha = alpha;
	}

	public void ShowHud(bool show)
	{
		hud.SetActive(show);
	}

	public void SetAnimationSpeed(float speed)
	{
		animationSpeed = speed;
	}

	public void SetCurrentState(PawnFsmState state)
	{
		fsm.currentState = state;
	}

	public GameObject FindSlot(string slot)
	{
		return Util.FindGameObject(fsm.gameObject, slot) ?? fsm.gameObject;
	}

	public bool HasBuff(AffectType type)
	{
		return buffs.ContainsKey(type);
	}

	public void AddBuff(TblBuff tblBuff, DateTime finishTime, string attackerSid)
	{
		BuffEntity e;
		if (!buffs.TryGetValue(tblBuff.AffectType, out e))
			buffs.Add(tblBuff.AffectType, e = new BuffEntity());
		e.AddBuff(this, tblBuff, finishTime, attackerSid);
		if (IsMine() && UIManager.Instance.battle.IsVisible())
			UIManager.Instance.battle.GetComponent<UIBattle>().AddBuff(tblBuff, GameInfo.server.CalcPeriod(finishTime));
	}

	public void RemoveBuff(AffectType type)
	{
		BuffEntity e;
		if (!buffs.TryGetValue(type, out e))
			return;
		buffs.Remove(type);
		e.RemoveBuff(this);
		if (IsMine() && UIManager.Instance.battle.IsVisible())
			UIManager.Instance.battle.GetComponent<UIBattle>().RemoveBuff(type);
	}

	// Insight widens the own camera to 1.5 times the growth zoom while it lasts.
	public void BeginGrowthMapScale()
	{
		fsm.StartCoroutine(GrowthMapScale());
	}

	IEnumerator GrowthMapScale()
	{
		Camera.main.orthographicSize = parameterBox.tblGrowth.Camera * 1.5f;
		while (HasBuff(AffectType.Insight))
			yield return null;
		Camera.main.orthographicSize = parameterBox.tblGrowth.Camera;
	}

	// The skill's slot must be ready: it starts cooling and its buff is put on the pawn.
	public bool BeginSkill(int skillIndex)
	{
		SkillSlotInfo slot = skillSet.GetSkillSlotInfoBySkill(skillIndex);
		if (slot == null || slot.IsCooling())
			return false;
		slot.BeginCooltime(this);
		TblBuff tblBuff = Tm.GetTblBuff(slot.tblSkill.Buff);
		if (tblBuff != null)
			AddBuff(tblBuff, GameInfo.server.ServerNow.AddSeconds(tblBuff.Duration), sid);
		return true;
	}
}
