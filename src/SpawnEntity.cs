/*
 * Holds a spawn row, its created count and its coroutine.
 */
using UnityEngine;

public class SpawnEntity
{
	public TblSpawn tblSpawn;
	public int countCreated;
	public Coroutine coroutine;
}
