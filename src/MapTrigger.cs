/*
 * Reacts to pawns entering and leaving a 2D trigger zone. Entry can set a run-speed rate, mark the
 * pawn hidden or push it out of a Bound zone. Exit undoes the speed and hiding, and for Bound
 * zones with invokeWhenEscape pushes the pawn back toward the zone's center. When a pawn with mine
 * set enters or leaves, the zone's environmental AudioSource is started or stopped; SoundManager
 * also calls these sound methods when sound is toggled.
 */
using UnityEngine;

public class MapTrigger : MonoBehaviour
{
    public enum TriggerType
    {
        Normal,
        Hide,
        JoinMap,
        Nest,
        Bound
    }

    /// <summary>
    /// True while a pawn with mine set is inside; PlayEnvironmentalSound does nothing while it is
    /// false.
    /// </summary>
    public bool activatedSound { get; protected set; }

    public TriggerType triggerType = TriggerType.Normal;

    /// <summary>
    /// Run-speed rate applied on entry; 0 leaves speed unchanged. Exit resets the rate to 0.
    /// </summary>
    public float speedRate = 0f;

    protected AudioSource environmentalSound = null;

    public int joinMapIndex = 0;

    /// <summary>
    /// For Bound zones: false pushes pawns away on entry, and true pushes them back inward on exit.
    /// </summary>
    public bool invokeWhenEscape = false;

	private Collider2D myCollider2D;
	private Vector3 center;

	void Awake ()
    {
	}

	/// <summary>
	/// center is the collider's world position plus its offset, added without scale or rotation.
	/// </summary>
	void Start()
	{
		environmentalSound = GetComponent<AudioSource>();
		myCollider2D = GetComponent<Collider2D>();
		center = myCollider2D.transform.position;
		center.x += myCollider2D.offset.x;
		center.y += myCollider2D.offset.y;
	}

	/// <summary>
	/// Plays only when a pawn with mine set is inside, an AudioSource exists, it is not already
	/// playing and sound is on.
	/// </summary>
	public void PlayEnvironmentalSound()
    {
        if (!activatedSound)
        {
            return;
        }

        if(environmentalSound == null)
        {
            return;
        }

        if(environmentalSound.isPlaying)
        {
            return;
        }

        if(!SoundManager.soundOn)
        {
            return;
        }

        environmentalSound.Play();
    }

    public void StopEnvironmentalSound()
    {
        if (environmentalSound == null)
        {
            return;
        }

        if(!environmentalSound.isPlaying)
        {
            return;
        }

        environmentalSound.Stop();
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // Looks up PawnFsm on the collider's parent; colliders without one are ignored.
        PawnFsm fsm = collider.transform.parent.GetComponent<PawnFsm>();
        if (fsm == null)
            return;

        Pawn pawn = fsm.owner;
        if (pawn == null)
            return;

        // Speed rate applies only to user, AI and server-object pawns.
        if(pawn.IsUser() || pawn.IsAI() || pawn.serverObject)
        {
            if(speedRate != 0f)
            {
                pawn.SetRunSpeedRate(speedRate);
            }
        }

        switch (triggerType)
        {
            case TriggerType.Hide:
                if (pawn.CanHide())
                {
                    pawn.SetHiding(true);
                }
                break;
		case TriggerType.JoinMap:
			if (pawn.mine && (SceneGameState)SceneManager.Instance.current.currentState == SceneGameState.Play )
			{
			}
			break;
            case TriggerType.Nest:
                if(pawn.mine && (SceneGameState)SceneManager.Instance.current.currentState == SceneGameState.Play)
                {
                }
                break;
            case TriggerType.Bound:
                if (!invokeWhenEscape)
                {
					// Pushes the pawn 2 units further from center. Example: center (0,0) and pawn
					// (3,4) give direction (0.6,0.8) and target (4.2,5.6). A forced move is not
					// overridden, and only a pawn with mine set plays the crash sound.
					Vector3 moveTo = (pawn.position - center).normalized * 2.0f + pawn.position;
					if(!pawn.pawnMove.forced)
						pawn.MoveToTarget(moveTo, pawn.runSpeed, true);
                    if (pawn.mine)
                    {
                        SoundManager.PlayCrashBound();
                    }
                }
                break;
        }

        if(pawn.mine)
        {
            activatedSound = true;
            PlayEnvironmentalSound();
        }
    }


    void OnTriggerExit2D(Collider2D collider)
    {
        PawnFsm fsm = collider.transform.parent.GetComponent<PawnFsm>();
        if (fsm == null)
            return;

        Pawn pawn = fsm.owner;
        if (pawn == null)
            return;

        // Pawns not yet ready are ignored on exit.
        if (!pawn.ready)
        {
            return;
        }

        if (pawn.IsUser() || pawn.IsAI() || pawn.serverObject)
        {
            if (pawn.parameterBox.runSpeedRate != 0f)
            {
                pawn.SetRunSpeedRate(0f);
            }
        }

        switch (triggerType)
        {
            case TriggerType.Hide:
                pawn.SetHiding(false);
                break;
            case TriggerType.Bound:
                if (invokeWhenEscape)
                {
					// Mirror of the entry push: the pawn moves 2 units toward center.
					Vector3 moveTo = (center - pawn.position).normalized * 2.0f + pawn.position;
					if(!pawn.pawnMove.forced)
						pawn.MoveToTarget(moveTo, pawn.runSpeed, true);
                    if (pawn.mine)
                    {
                        SoundManager.PlayCrashBound();
                    }
                }
                break;
        }

        if (pawn.mine)
        {
            activatedSound = false;
            StopEnvironmentalSound();
        }
    }
}
