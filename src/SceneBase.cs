using UnityEngine;
using System;
using System.Collections;
using System.Reflection;

/// <summary>
/// Base of the scenes. Setting currentState runs the old state's _Exit, then starts the new state's _Enter;
/// Update calls the state's _Update. The state methods are the scene's own, found by name.
/// </summary>
public class SceneBase : MonoBehaviour
{
	public int battleMode;
	protected string levelName;
	protected AsyncOperation operation;
	protected TblBattleMode tblBattleMode;

	private Enum state;
	private MethodInfo stateUpdate;

	public Enum currentState
	{
		get { return state; }
		set
		{
			if (state != null)
				RunState("_Exit");
			state = value;
			stateUpdate = FindState("_Update");
			RunState("_Enter");
		}
	}

	public static SceneBase Create(GameObject host, MakeSceneInfo info)
	{
		SceneBase scene = host.AddComponent(info.type) as SceneBase;
		if (scene == null)
			return null;

		scene.levelName = info.levelName;
		scene.battleMode = info.battleMode;
		return scene;
	}

	private MethodInfo FindState(string suffix)
	{
		return GetType().GetMethod(state + suffix, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
	}

	private void RunState(string suffix)
	{
		MethodInfo m = FindState(suffix);
		if (m != null)
			StartCoroutine((IEnumerator)m.Invoke(this, null));
	}

	protected virtual void Update()
	{
		if (stateUpdate != null)
			stateUpdate.Invoke(this, null);
	}

	protected virtual void OnDestroy()
	{
	}

	public virtual void Destroy()
	{
		StopAllCoroutines();
	}

	protected IEnumerator ResetMemory()
	{
		yield return Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	protected void QuerySpawnArea()
	{
		TSingleton<PawnManager>.Instance.spawnAreas.Clear();
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("SpawnArea"))
			TSingleton<PawnManager>.Instance.spawnAreas.Add(go.GetComponent<BoxCollider2D>());
	}

	protected void ProcessDebugInput()
	{
		// The debug keys are a keyboard's; the player has none.
	}

	// A tap on the map (not over the UI) moves the player to that point at its run speed and tells the battle server.
	protected bool ProcessPlayerInput()
	{
		Pawn player = TSingleton<PawnManager>.Instance.player;
		if (player == null || Input.GetMouseButtonUp(0) == false || UICamera.isOverUI)
			return false;
		Vector3 target = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		target.z = 0f;
		player.MoveToTarget(target, player.runSpeed);
		SyriRelNetBase<NetBattle>.Instance.Send_Move(player);
		return true;
	}

	// A second camera draws the monopoly layer (which the main camera leaves out) over the target.
	public void BeginOverlayCamera(Transform target)
	{
		GameObject go = new GameObject("OverlayCamera");
		Camera cam = go.AddComponent<Camera>();
		cam.cullingMask = 1 << Defines.layerMonopoly;
		cam.orthographicSize = Camera.main.orthographicSize;
		go.transform.position = Camera.main.transform.position;
		go.AddComponent<TraceCamera2D>().target = target;
	}
}
