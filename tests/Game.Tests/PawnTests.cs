/*
 * Tests pawn behaviour on a bare engine: movement, skills, buffs, map triggers, NPC spawning and
 * install skills. Make clears the engine, adds a main camera, loads the tables, resets game and
 * pawn state, and creates one pawn at the origin, so each test starts from the same world. Wait
 * then advances engine time in 0.1 steps, with no condition to stop early.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PawnTests
{
	static PawnManager PM { get { return PawnManager.Instance; } }

	static Pawn Make(int ch = 1, bool mine = false)
	{
		Engine.Clear();
		new GameObject("cam") { tag = "MainCamera" }.AddComponent<Camera>();
		for (var e = Tm.LoadAll(); e.MoveNext();) { }
		GameInfo.Reset();
		GameInfo.account._id = "a";
		PM.Reset();
		PM.spawnAreas.Clear();
		return PM.CreatePlayer("s", "n", Vector3.zero, 0f, new PawnInfo { charIndex = ch }, null, mine);
	}

	static int Npcs() { return PM.pawns.FindAll(q => q.tblChar.Npc).Count; }
	static void Wait(float s) { Engine.Run(() => false, s, 0.1f); }
	static void Buff(Pawn p, int i) { TblBuff b = Tm.GetTblBuff(i); p.AddBuff(b, GameInfo.server.ServerNow.AddSeconds(b.Duration), "x"); }

	[Fact]
	public void Moves_over_frames_and_a_forced_move_is_not_interrupted()
	{
		Pawn p = Make();
		Assert.True(p.ready && p.touchCollider.transform.parent.GetComponent<PawnFsm>().owner == p && p.touchCollider.gameObject.layer == Defines.layerTouchCollider);
		// At speed 3 for 0.5 s the pawn covers 1.5; facing +x reads as a z angle of 270, checked
		// here as -90.
		p.MoveToTarget(new Vector3(3, 0), 3f);
		Wait(0.5f);
		Assert.Equal(1.5f, p.position.x, 3);
		Assert.Equal(PawnFsmState.Move, p.fsm.currentState);
		Assert.Equal(-90f, p.rotation.eulerAngles.z - 360f, 2);
		p.StopMoving();
		Wait(0.5f);
		Assert.Equal(1.5f, p.position.x, 3);
		// The forced move to (0, 2) ignores the next move order and the stop; at speed 2 it covers
		// the distance of 2 within the 2 s wait and then clears forced.
		p.MoveToTarget(new Vector3(0, 2), 2f, true);
		p.MoveToTarget(new Vector3(9, 0), 2f);
		p.StopMoving();
		Wait(2f);
		Assert.Equal(new Vector3(0, 2), p.position);
		Assert.True(p.fsm.currentState == PawnFsmState.Idle && !p.pawnMove.forced);
	}

	[Fact]
	public void Skill_starts_its_cooldown_and_buff_and_is_refused_while_cooling()
	{
		Pawn p = Make();
		PM.CreateLobbyPlayer(new CharSlot { index = 2, level = 3 }, q => p = q);
		Assert.True(p.BeginSkill(2));
		Assert.InRange(p.skillSet.GetSkillSlotInfoBySkill(2).GetCooltime(), 10.9f, 11f);
		Assert.True(p.HasBuff(AffectType.Stealth));
		Assert.False(p.BeginSkill(2));
		Assert.False(p.BeginSkill(5));
		PM.CreateLobbyPlayer(new CharSlot { index = 101, level = 1 }, q => p = q);
		Assert.False(p.BeginSkill(2));
	}

	[Fact]
	public void Buffs_keep_one_entity_per_type_and_run_their_rules()
	{
		Pawn p = Make(), other = PM.CreatePlayer("o", "o", Vector3.zero, 0f, new PawnInfo { charIndex = 2 }, null, false);
		other.targetPawn = p;
		Buff(p, 1);
		// Stealth (buff 1) fades the pawn to 0.04, hides its touch collider and HUD, and drops it
		// as other's target.
		Assert.Equal(0.04f, p.alpha);
		Assert.False(p.touchCollider.enabled || p.hud.activeSelf);
		Assert.Null(other.targetPawn);
		Assert.NotNull(p.transform.Find("eff_stealth(Clone)"));
		Buff(p, 6);
		Assert.Null(p.transform.Find("eff_stun(Clone)"));
		Wait(3f);
		// A 1 s stealth added on top does not shorten the one already held: it is still there 2.5
		// s later and gone a second after that.
		p.AddBuff(Tm.GetTblBuff(1), GameInfo.server.ServerNow.AddSeconds(1), "x");
		Wait(2.5f);
		Assert.True(p.HasBuff(AffectType.Stealth));
		Wait(1f);
		Assert.False(p.HasBuff(AffectType.Stealth));
		Assert.True(p.alpha == 1f && p.touchCollider.enabled && p.hud.activeSelf);

		Buff(p, 3);
		Assert.True(p.parameterBox.dash);
		Wait(0.6f);
		// Buff 3 dashes the pawn to (0, 10) within 0.6 s and leaves it stopped.
		Assert.Equal(new Vector3(0, 10), p.position);
		Assert.False(p.parameterBox.dash || p.pawnMove.moving);
		Buff(p, 9);
		Buff(p, 6);
		Assert.Equal(PawnFsmState.Fear, p.fsm.currentState);
		p.RemoveBuff(AffectType.Fear);
		Assert.Equal(PawnFsmState.Idle, p.fsm.currentState);

		// A local player with extra data {7, 4} becomes PM.player, widens the camera to 7.5 and
		// records 50 for account a; after 10.1 s the camera is back at 5, and fever and Insight
		// are gone.
		Pawn me = PM.CreatePlayer("m", "m", Vector3.zero, 0f, new PawnInfo { charIndex = 1 }, new List<object> { 7L, 4L }, true);
		Assert.Same(me, PM.player);
		Assert.Equal(7.5f, Camera.main.orthographicSize);
		Assert.Equal(50, GameInfo.battleInfo.weightStackDamage["a"]);
		Wait(10.1f);
		Assert.Equal(5f, Camera.main.orthographicSize);
		Assert.False(me.parameterBox.fever || me.HasBuff(AffectType.Insight));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Map_triggers_spawns_hiding_and_install_skills()
	{
		Pawn p = Make(1, true);
		SoundManager.soundOn = true;
		new GameObject("ground") { layer = Defines.layerGround }.AddComponent<BoxCollider2D>().size = new Vector2(40, 40);
		GameObject g = new GameObject("hide") { tag = "HideTrigger" };
		g.transform.position = new Vector3(3, 0);
		g.AddComponent<BoxCollider2D>().isTrigger = true;
		g.AddComponent<AudioSource>().loop = true;
		MapTrigger t = g.AddComponent<MapTrigger>();
		t.triggerType = MapTrigger.TriggerType.Hide;
		t.speedRate = 0.5f;
		Engine.Step();
		p.transform.position = g.transform.position;
		Engine.Step();
		// Inside the hide trigger with speedRate 0.5, the run speed halves from 3 to 1.5, alpha
		// drops to 0.5 and the looping audio plays; leaving restores all three.
		Assert.True(p.hiding && p.alpha == 0.5f && p.runSpeed == 1.5f && g.GetComponent<AudioSource>().isPlaying);
		p.transform.position = Vector3.zero;
		Engine.Step();
		Assert.False(p.hiding || p.runSpeed != 3f || g.GetComponent<AudioSource>().isPlaying);
		MapTrigger b = UnityEngine.Object.Instantiate(t);
		b.triggerType = MapTrigger.TriggerType.Bound;
		b.transform.position = new Vector3(-0.8f, 0);
		Engine.Step();
		p.MoveToTarget(new Vector3(-5, 0), 3f);
		Wait(1.4f);
		// The bound trigger copy at x -0.8 keeps the pawn from reaching x -5; the expected stop is
		// (2, 0).
		Assert.Equal(new Vector3(2, 0), p.position);

		SceneManager.Instance.GatherMapObjectsInfo();
		// g is 3 from the origin, inside the radius; from (-3, 0) it is 6 away, outside 5, and the
		// bound copy 2.2 away does not count as hiding.
		Assert.Same(g, SceneManager.Instance.FindNearHiding(Vector3.zero, 3f));
		Assert.Null(SceneManager.Instance.FindNearHiding(new Vector3(-3, 0), 5f));

		MapSpawn s = new GameObject("spawn").AddComponent<MapSpawn>();
		// One NPC is made at the start, then one per second up to two; after 3.5 s the count has
		// stopped at that maximum.
		s.npcID = 101; s.spawnMaxCount = 2; s.initialSpawnCount = 1; s.spawnIntervalMin = s.spawnIntervalMax = 1f;
		Wait(3.5f);
		Assert.Equal(2, s.npcList.Count);
		Assert.Equal(2, Npcs());

		GameObject top = new GameObject("top"), c1 = new GameObject("c1"), c2 = new GameObject("c2");
		Util.AttachTo(top, c1);
		Util.AttachTo(top, c2);
		c1.AddComponent<PawnInstallSkill>().SetInfo(Tm.GetTblSkill(3));
		Animation anim = c2.AddComponent<Animation>();
		anim.Play();
		c2.AddComponent<PawnInstallSkill>().SetInfo(Tm.GetTblSkill(1));
		Wait(2.6f);
		// After 2.6 s c1 has gone inactive, while the parent stays active as long as c2's
		// animation plays; stopping it deactivates the parent on the next frame.
		Assert.True(top.activeSelf && !c1.activeSelf);
		anim.Stop();
		Engine.Step();
		Assert.False(top.activeSelf);

		SpawnManager sm = SpawnManager.Instance;
		sm.Initialize(2);
		// Initialize(2) adds two NPCs to the two from the MapSpawn; after Reset and 3 s two more
		// appear, for a total of 6.
		Assert.Equal(4, Npcs());
		Wait(1.05f);
		sm.Reset();
		Wait(3f);
		Assert.Equal(6, Npcs());
		Assert.Empty(Engine.errors);
	}
}
