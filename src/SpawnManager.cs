/*
 * Each table row runs its own coroutine, kept on the row's entity so that Reset can stop it before
 * Initialize starts a fresh set. The manager is kept across scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Spawns the battle mode's table NPCs in the map's spawn areas: each row makes countPerRow NPCs, one per interval.
public class SpawnManager : SyriRelSingleton<SpawnManager>
{
	public int countPerRow = 3;
	public float interval = 1f;
	public List<SpawnEntity> entities = new List<SpawnEntity>();

	protected override void Awake()
	{
		base.Awake();
		DontDestroy();
	}

	public void Reset()
	{
		// Stopping the coroutines before clearing the list keeps old rows from spawning after the
		// spawns are set up again.
		foreach (SpawnEntity e in entities)
			StopCoroutine(e.coroutine);
		entities.Clear();
	}

	public void Initialize(int battleMode)
	{
		Reset();
		List<TblSpawn> list = Tm.GetTblSpawnList(battleMode);
		// A mode with no spawn rows gets a null list, and nothing starts.
		if (list == null)
			return;
		foreach (TblSpawn t in list)
		{
			SpawnEntity e = new SpawnEntity { tblSpawn = t };
			entities.Add(e);
			e.coroutine = StartCoroutine(Spawn(e));
		}
	}

	IEnumerator Spawn(SpawnEntity e)
	{
		while (e.countCreated < countPerRow)
		{
			PawnManager.Instance.CreateNpc(PawnManager.Instance.SpawnPoint(), Quaternion.Euler(0f, 0f, Random.Range(0, 360)), e.tblSpawn.NpcID);
			e.countCreated++;
			// With the defaults of 3 and 1 second, NPCs appear at 0, 1 and 2 seconds, and the
			// coroutine ends at 3.
			yield return new WaitForSeconds(interval);
		}
	}
}
