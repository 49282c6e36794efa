using System;
using System.Collections;
using UnityEngine;

// The pawn's behaviour on its object: its state, its move each frame and the spawn it plays.
public class PawnFsm : MonoBehaviour
{
	public Pawn owner;
	public PawnFsmState currentState = PawnFsmState.Idle;
	public Action<Pawn> fnCompletedSpawn;
	public float spawnTime = 0.5f;

	void Update()
	{
		if (owner.pawnMove.Step(transform) && currentState == PawnFsmState.Move)
			currentState = PawnFsmState.Idle;
	}

	// The own pawn's spawn: the screen fades in on it.
	public void PlayCreateMine()
	{
		UIManager.Fade(FadeType.In, 1f);
		StartCoroutine(PlaySpawn());
	}

	IEnumerator PlaySpawn()
	{
		currentState = PawnFsmState.Spawn;
		yield return new WaitForSeconds(spawnTime);
		currentState = PawnFsmState.Idle;
		if (fnCompletedSpawn != null)
			fnCompletedSpawn(owner);
	}
}
