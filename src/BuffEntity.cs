/*
 * Tracks one active buff on a pawn. AddBuff applies the buff's sound, visual, movement and state
 * effects and starts an expiry coroutine on the pawn's fsm. RemoveBuff reverses those effects, and
 * ProcWaiting ends the buff when the timer runs out by handing removal back to the pawn.
 * Reapplying while the timer runs does not restart it; the new duration is queued in addLifeTime,
 * and ProcWaiting waits again for that amount. Effect objects arrive asynchronously through
 * OnEffect1 and OnEffect2, which discard them if the buff has already ended.
 */
using UnityEngine;
using System.Collections;
using System;

public class BuffEntity
{
    /// <summary>
    /// Non-null while the expiry timer runs. ProcWaiting replaces it when it restarts for an
    /// extension, and RemoveBuff stops and clears it.
    /// </summary>
    private Coroutine    coroutineBuff;
    /// <summary>
    /// Seconds queued by re-applications while a timer was running. ProcWaiting consumes and zeroes
    /// it, and RemoveBuff zeroes it.
    /// </summary>
    private float        addLifeTime;
    /// <summary>
    /// Effect1 instance, stored by OnEffect1 once the asynchronous play completes.
    /// </summary>
    private GameObject   goEffect1;
    private GameObject   goEffect2;

    public  AffectType   affectType { get; protected set; }
    public  TblBuff      tblBuff { get; protected set; }
    public  string       attackerSid { get; protected set; }

    /// <summary>
    /// The wait is the remaining server time until finishTime, so a finishTime already past gives a
    /// zero or negative wait. The dash and fever flags are set before RefreshStat is called, and
    /// the per-type movement and visibility steps come after it.
    /// </summary>
    public void AddBuff(Pawn owner, TblBuff tblBuff, DateTime finishTime, string attackerSid)
    {
        this.affectType = tblBuff.AffectType;
        this.tblBuff = tblBuff;
        this.attackerSid = attackerSid;

        if (owner.mine && !string.IsNullOrEmpty(tblBuff.Sound))
        {
            SoundManager.PlaySound(tblBuff.Sound);
        }

        // Example: a finishTime 5.5 s after ServerNow gives a 5.5 s wait.
        float duration = (float)(finishTime - GameInfo.server.ServerNow).TotalSeconds;
        // A running timer means this is a re-application, so the time is extended instead of
        // starting a second coroutine.
        if (coroutineBuff != null)
        {
            addLifeTime += duration;
        }
        else
        {
            coroutineBuff = owner.fsm.StartCoroutine(ProcWaiting(owner, duration));
        }

        // Normally true only on the first application; an extension adds to addLifeTime and skips
        // the effect request.
        if (addLifeTime == 0f)
        {
            // Other pawns under Stealth hide their buff effects, while a pawn with mine set always
            // shows them.
            bool show = owner.mine || !owner.HasBuff(AffectType.Stealth);
            if (SceneManager.Instance.IsLobby())
            {
                show = true;
            }
            // The Stealth buff's own effect is always shown, overriding the check above.
            if(tblBuff.AffectType == AffectType.Stealth)
            {
                show = true;
            }

            if (show)
            {
                Vector3 scale = Vector3.one * owner.parameterBox.scale;

                // Piranha buffs get no Effect1 visual here.
                if (tblBuff.AffectType != AffectType.Piranha)
                {
                    // Skips the request when an instance already exists. If two requests still
                    // overlap, OnEffect1 destroys the older instance.
                    if(goEffect1 == null)
                    {
                        GameObject effectRoot = owner.FindSlot(tblBuff.Slot1);
                        EffectManager.Play(tblBuff.Effect1, Vector3.zero, scale, effectRoot, OnEffect1);
                    }
                }
            }
        }

        if (tblBuff.AffectType == AffectType.Dash)
        {
            if (SceneManager.Instance.IsLobby())
            {
                // Speed is distance over time: Param1 is the dash distance used below and Duration
                // is the time. Example: Param1 6 and Duration 0.5 give 12 units per second. In the
                // lobby the result is scaled by a constant.
                owner.parameterBox.dashSpeed = GlobalData.LOBBY_PAWN_SPEEDUP_PLAYER * tblBuff.Param1 / tblBuff.Duration;
            }
            else
            {
                owner.parameterBox.dashSpeed = tblBuff.Param1 / tblBuff.Duration;
            }
            owner.parameterBox.dash = true;
        }

        if (tblBuff.AffectType == AffectType.Fever)
        {
            // Fever flag, UI and the stack-damage weight change only when IsMine is true, keyed by
            // the account id.
            if (owner.IsMine())
            {
                owner.parameterBox.fever = true;
                UIManager.Instance.battle.GetComponent<UIBattle>().UIFeverActive(true);
                GameInfo.battleInfo.SetWeightStackDamege(GameInfo.account._id, (int)tblBuff.Param1);
            }
        }

        if (tblBuff.AffectType == AffectType.Peace)
        {
            owner.SetCurrentState(PawnFsmState.Peace);
        }

        owner.RefreshStat();

        if (tblBuff.AffectType == AffectType.Stealth)
        {
            PawnManager.Instance.ResetTarget(owner);

            // Pawns with mine set, allies and lobby pawns stay faintly visible at 0.3 alpha.
            // Enemies drop to 0.04 alpha and have their touch collider disabled.
            if (owner.mine || !owner.IsEnemy(GameInfo.battleInfo.team) || SceneManager.Instance.IsLobby())
            {
                owner.SetAlpha(0.3f);
            }
            else
            {
                owner.touchCollider.enabled = false;
                owner.SetAlpha(0.04f);
            }

            owner.ShowHud(false);
        }
        else if (tblBuff.AffectType == AffectType.Stun)
        {
            owner.StopMoving();
        }
        else if (tblBuff.AffectType == AffectType.Insight)
        {
            if (owner.mine)
            {
                owner.BeginGrowthMapScale();
            }
        }
        else if (tblBuff.AffectType == AffectType.SpeedySwim)
        {
            if (owner.mine)
            {
                // Only applies to a pawn with mine set and no target: it swims straight along
                // transform.up for the whole buff. Example: runSpeed 6, base Speed 4 and a 2 s
                // duration give animation speed 1.5 and a target 12 units ahead.
                if (owner.targetPawn == null)
                {
                    float speedRatio = owner.runSpeed / owner.tblChar.Speed;
                    owner.SetAnimationSpeed(speedRatio);
                    float distance = owner.runSpeed * duration;
                    Vector3 targetPosition = owner.transform.up * distance + owner.position;
                    owner.MoveToTarget(targetPosition, owner.runSpeed);
                }
            }
        }
        else if (tblBuff.AffectType == AffectType.Fear)
        {
            owner.SetCurrentState(PawnFsmState.Fear);
        }
        else if (tblBuff.AffectType == AffectType.Dash)
        {
            // The destination is Param1 units along the pawn's facing; at dashSpeed it is reached
            // in about Duration seconds.
            Vector3 targetPosition = owner.position + owner.rotation * Vector3.up * tblBuff.Param1;
            owner.MoveToTarget(targetPosition, owner.parameterBox.dashSpeed);
        }
		else if(tblBuff.AffectType == AffectType.Purify)
		{
		}
    }

    /// <summary>
    /// Callback from EffectManager.Play that replaces any previous instance. If the buff ended
    /// before the effect loaded (coroutineBuff null), it destroys the new object so the effect
    /// cannot outlive the buff.
    /// </summary>
    void OnEffect1(GameObject go)
    {
        if (goEffect1 != null)
        {
            UnityEngine.Object.Destroy(goEffect1);
        }

        if(coroutineBuff==null)
        {
            UnityEngine.Object.Destroy(go);
            go = null;
        }

        goEffect1 = go;
    }

    /// <summary>
    /// Same handling as OnEffect1, for the second effect slot.
    /// </summary>
    void OnEffect2(GameObject go)
    {
        if (goEffect2 != null)
        {
            UnityEngine.Object.Destroy(goEffect2);
        }

        if (coroutineBuff == null)
        {
            UnityEngine.Object.Destroy(go);
            go = null;
        }

        goEffect2 = go;
    }

    /// <summary>
    /// Removes the visuals while the buff and its timer keep running; RestoreEffect can bring
    /// Effect1 back.
    /// </summary>
    public void ClearEffect()
    {
        if (goEffect1 != null)
        {
            UnityEngine.Object.Destroy(goEffect1);
            goEffect1 = null;
        }
        if (goEffect2 != null)
        {
            UnityEngine.Object.Destroy(goEffect2);
            goEffect2 = null;
        }
    }

    /// <summary>
    /// Recreates Effect1 only after AddBuff has set tblBuff, and not while the owner is in Stealth.
    /// Its scale comes from the owner's transform, not parameterBox.scale.
    /// </summary>
    public void RestoreEffect(Pawn owner)
    {
        if (tblBuff == null) return;
        if (owner.HasBuff(AffectType.Stealth)) return;

        if(goEffect1 == null)
        {
            GameObject effectRoot = owner.FindSlot(tblBuff.Slot1);
            EffectManager.Play(tblBuff.Effect1, Vector3.zero, owner.transform.localScale, effectRoot, OnEffect1);
        }
    }

    /// <summary>
    /// Drops queued time, destroys the effects and stops the timer, then undoes the per-type
    /// changes made in AddBuff. Stun, Insight and Purify have no branch here.
    /// </summary>
    public void RemoveBuff(Pawn owner)
    {
        addLifeTime = 0f;

        if(goEffect1!=null)
        {
            UnityEngine.Object.Destroy(goEffect1);
        }
        if(goEffect2!=null)
        {
            UnityEngine.Object.Destroy(goEffect2);
        }
        if(coroutineBuff!=null)
        {
            owner.fsm.StopCoroutine(coroutineBuff);
            coroutineBuff = null;
        }

        if (tblBuff.AffectType == AffectType.Stealth)
        {
            owner.SetAlpha(1f);
            owner.touchCollider.enabled = true;

            owner.ShowHud(true);
        }
        else if (tblBuff.AffectType == AffectType.SpeedySwim)
        {
            owner.SetAnimationSpeed(1f);
        }
        else if (tblBuff.AffectType == AffectType.Fear)
        {
            owner.SetCurrentState(PawnFsmState.Idle);
        }
        else if (tblBuff.AffectType == AffectType.Dash)
        {
            owner.parameterBox.dash = false;
            // Stops movement when the dash ends. For a pawn with mine set, CameraSmooth is eased
            // down to zero. When IsMyOwn is true, the pawn is also reported through
            // NetBattle.Send_Move.
            owner.StopMoving(true, true);
            if (owner.mine)
            {
                owner.fsm.StartCoroutine(CameraSmoothMove());
            }
            if(owner.IsMyOwn())
            {
                NetBattle.Instance.Send_Move(owner);
            }
        }
        else if (tblBuff.AffectType == AffectType.Fever)
        {
            if (owner.IsMine())
            {
                owner.parameterBox.fever = false;
                UIManager.Instance.battle.GetComponent<UIBattle>().UIFeverActive(false);

                GameInfo.battleInfo.SetWeightStackDamege(GameInfo.account._id , 0);
            }
        }
        else if (tblBuff.AffectType == AffectType.Peace)
        {
            owner.SetCurrentState(PawnFsmState.Idle);
        }
    }

    /// <summary>
    /// Example: a 5 s buff re-applied twice, with 3 s and 2 s remaining, queues 5 s. After the
    /// first 5 s wait a new coroutine waits 5 s more, and then the buff ends.
    /// </summary>
    IEnumerator ProcWaiting(Pawn owner, float duration)
    {
        yield return new WaitForSeconds(duration);

        // A queued extension restarts the wait with the queued time (addLifeTime) and resets the
        // queue.
        if (addLifeTime > 0f)
        {
            coroutineBuff = owner.fsm.StartCoroutine(ProcWaiting(owner, addLifeTime));
            addLifeTime = 0f;
            yield break;
        }

        // Destroys the effects before owner.RemoveBuff takes over removal.
        if (goEffect1 != null)
        {
            UnityEngine.Object.Destroy(goEffect1);
        }
        if (goEffect2 != null)
        {
            UnityEngine.Object.Destroy(goEffect2);
        }

        owner.RemoveBuff(affectType);
    }

    /// <summary>
    /// Lowers CameraSmooth by 0.3 per second, clamped at 0; from 0.6 it reaches 0 after about 2
    /// seconds.
    /// </summary>
    IEnumerator CameraSmoothMove()
    {
        while (GameInfo.battleInfo.CameraSmooth > 0f)
        {
            GameInfo.battleInfo.CameraSmooth -= 0.3f * Time.deltaTime;
            if (GameInfo.battleInfo.CameraSmooth < 0f)
            {
                GameInfo.battleInfo.CameraSmooth = 0f;
            }
            yield return null;
        }
    }
}
