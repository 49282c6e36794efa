/*
 * Owns the active SceneBase and switches scenes on a frame after a request. SetNextScene only
 * records the request in makeSceneInfo. Update then resets shared managers, creates the next scene
 * component on this object, tears down the old one, and clears the request. It also keeps the
 * map's hide triggers for nearest-hiding queries, and provides the entry points for restarting at
 * the intro or returning to the lobby, which uses battle mode 100.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class SceneManager : SyriRelSingleton<SceneManager>
{
	public		SceneBase				current { get; protected set; }
	
	protected	MakeSceneInfo			makeSceneInfo = new MakeSceneInfo();
	
	/// <summary>
	/// Filled by GatherMapObjectsInfo and emptied on every scene change.
	/// </summary>
	private		List<Transform>			triggersHiding = new List<Transform>();

	protected override void Awake()
	{
		base.Awake();
		
		// The manager survives scene loads, so current and pending requests persist across them.
		DontDestroy();
	}

	public virtual void Initialize(Type t, string levelName)
	{
		SetNextScene(t, levelName);
	}
	
	protected virtual void Update()
	{
		ProcessChangeScene();
	}
	
	public void SetNextScene(Type t, string levelName)
	{
		makeSceneInfo.Set(t, levelName);
	}
	
	public void SetNextScene(Type t, int battleMode)
	{
		makeSceneInfo.Set(t, battleMode);
	}
	
	protected void ProcessChangeScene()
	{
		if (makeSceneInfo.active == false)
			return;
		
		ResetManagers();
		
		SceneBase next = SceneBase.Create(this.gameObject, makeSceneInfo);
		// If creation fails, the request stays active, so the next Update resets the managers and
		// tries again.
		if (next == null)
			return;
		
		if (current != null)
		{
			SceneBase s = current.GetComponent<SceneBase>();
			
			if (s != null)
			{
				// The old scene's Destroy runs before its component is disabled and destroyed, so
				// scene-specific cleanup such as SceneGame's happens first.
				s.Destroy();
			}

			current.enabled = false;
			GameObject.Destroy(current);
		}
	
		
		current = next;

		makeSceneInfo.Reset();
	}
	
	private void ResetManagers()
	{
		triggersHiding.Clear();

		SoundManager.StopBGM();

		SyriRelSingleton<SpawnManager>.Instance.Reset();
		TSingleton<PawnManager>.Instance.Reset();
		TSingleton<UIManager>.Instance.HideContentsUI();
		SyriRelSingleton<Storage>.Instance.Reset(false);
	}
	
	public T GetScene<T>() where T : SceneBase
	{
		if (current == null)
			return null;
		
		return current as T;
	}
	
	public int GetBattleMode()
	{
		if (current == null)
			return 0;
		
		return current.battleMode;
	}

	public bool IsLobby()
	{
		// Battle mode 100 marks the lobby; GotoLobby requests the lobby with this value.
		return (GetBattleMode() == 100);
	}

	public void GatherMapObjectsInfo()
	{
		// Only tagged objects whose MapTrigger is of type Hide are kept.
		GameObject[] findObjs = GameObject.FindGameObjectsWithTag("HideTrigger");

		for (int i = 0; i < findObjs.Length; ++i)
		{
			MapTrigger mapTrigger = findObjs[i].GetComponent<MapTrigger>();
			if (mapTrigger == null)
				continue;
			
			if (mapTrigger.triggerType != MapTrigger.TriggerType.Hide)
				continue;

			triggersHiding.Add(findObjs[i].transform);
		}
	}
	
	public GameObject FindNearHiding(Vector3 orig, float range)
	{
		Transform trs = null;
		float distance = 0f;
		
		// Works in squared distances. Each trigger's squared distance is reduced by its x scale
		// squared, and any result within the current bound becomes the new bound.
		float minDist = range * range;
		GameObject found = null;

		for (int i = 0; i < triggersHiding.Count; ++i)
		{
			trs = triggersHiding[i];

			// For example, with range 5 the bound is 25. A trigger 4 units away with x scale 2
			// gives 16 - 4 = 12, which then becomes the bound. If no trigger qualifies, the method
			// returns null.
			distance = (trs.position - orig).sqrMagnitude - (trs.localScale.x * trs.localScale.x);

			if (distance > minDist)
				continue;

			minDist = distance;
			found = trs.gameObject;
		}

		return found;		
	}
	
	public void GoToFirstScene()
	{	
		// clear infos
		GameInfo.Reset();
		
		// clear platform
		SyriRelSingleton<MnPlatformManager>.Instance.Reset();
		
		// clear patch
		SyriRelSingleton<PatchManager>.Instance.Reset();
		
		// clear ui
		TSingleton<UIManager>.Instance.Reset();
		
		// clear storage
		SyriRelSingleton<Storage>.Instance.Reset(true);
		
		// hide message box
		if (TSingleton<UIManager>.Instance.msgBox.IsVisible() == true)
		{
			TSingleton<UIManager>.Instance.msgBox.Hide();
		}
		
		// close net
		SyriRelNetBase<NetLobby>.Instance.disconnectReserved = true;
		// disconnectReserved is set before each Close call on both the lobby and battle
		// connections.
		SyriRelNetBase<NetLobby>.Instance.Close();
		SyriRelNetBase<NetBattle>.Instance.disconnectReserved = true;
		SyriRelNetBase<NetBattle>.Instance.Close();
			
		// go to first scene
		SyriRelSingleton<SceneManager>.Instance.SetNextScene(typeof(SceneIntro), "intro");
	}
	
	public void GotoLobby(bool firstLoading = false)
	{
		StartCoroutine(GotoLobbyAsync(firstLoading));
	}
	
	private IEnumerator GotoLobbyAsync(bool firstLoading)
	{	
		bool startFade = false;
		// A fade-out runs only when this is not the first loading and the fade panel is nearly
		// transparent (alpha at most 0.001) or has no object. This avoids fading again over a
		// screen that is already dark.
		if (firstLoading == false)
		{
			if (TSingleton<UIManager>.Instance.fade.gameObject != null)
			{
				UIFade fade = TSingleton<UIManager>.Instance.fade.GetComponent<UIFade>();
				if (fade.uiPanel.alpha <= 0.001f)
				{
					startFade = true;
				}
			}
			else
			{
				startFade = true; 
			}
		}
			
		if (startFade == true)
		{
			UIManager.Fade(FadeType.Out, 0.5f);
			yield return new WaitForSeconds(0.5f);
		}
		
		if (TSingleton<UIManager>.Instance.battleWaiting.IsVisible() == true)
		{
			TSingleton<UIManager>.Instance.battleWaiting.Hide();
		}

		// The lobby is requested by battle mode 100, which IsLobby checks for.
		SyriRelSingleton<SceneManager>.Instance.SetNextScene(typeof(SceneLobby), 100);
	}
}
