/*
 * Keeps a population of one NPC type at this transform. Start spawns initialSpawnCount at once;
 * then, after each random wait between spawnIntervalMin and spawnIntervalMax, collected pawns are
 * pruned and one more is requested, up to spawnMaxCount. Pawns are tracked only through weak
 * references added in the creation callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapSpawn : MonoBehaviour
{
    public int npcID;

    public int spawnMaxCount = 0;
    public int initialSpawnCount = 0;

    public float spawnIntervalMin = 0f;
    public float spawnIntervalMax = 0f;

    private Transform myTransform;

    /// <summary>
    /// Weak references keep the list from holding pawns alive; an entry is pruned once its pawn is
    /// garbage-collected.
    /// </summary>
    public List<System.WeakReference> npcList = new List<System.WeakReference>();


    // Use this for initialization
    void Start()
    {
        myTransform = transform;
        StartCoroutine(UpdateProc());
    }

    IEnumerator UpdateProc()
    {
        for (int i = 0; i < initialSpawnCount; i++)
        {
            Spawn();
        }

        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(spawnIntervalMin, spawnIntervalMax));

            for (int i = npcList.Count - 1; i >= 0; i--)
            {
                if (!npcList[i].IsAlive)
                    npcList.Remove(npcList[i]);
            }
            Spawn();
        }
    }

    public void Spawn()
    {
        // The count covers only pawns whose creation callback has run, so requests still pending
        // are not counted.
        if (npcList.Count >= spawnMaxCount) 
        {
            return;
        }

        PawnManager.Instance.CreateNpc(myTransform.position, myTransform.rotation, npcID, OnCompleted);
    }

    void OnCompleted(Pawn pawn)
    {
        npcList.Add(new System.WeakReference(pawn));
    }
}
