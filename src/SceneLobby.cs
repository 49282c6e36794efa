/*
 * Runs the lobby scene. Scene_Load_Enter loads the map and the lobby UIs, creates lobby pawns,
 * applies any pending battle reward and waits for storage. It then either opens the lobby or, when
 * LocalInfo.tutorials is set, starts the first tutorial battle. During Play, each frame sends a
 * released tap to at most one handler, in this order: island picking, character touch, ground
 * touch. Character and ground taps each have their own 0.5 second cooldown, kept in the two time
 * fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
public class SceneLobby : SceneBase
{
	
	/// <summary>
	/// Time of the last NPC spawned by a ground tap; ProcessTouchGround ignores taps within 0.5 s
	/// of it.
	/// </summary>
	float lastCreateTime = 0;
	/// <summary>
	/// Time of the last handled character tap; ProcessTouchChar ignores taps within 0.5 s of it.
	/// </summary>
	float lastCharTouchTime = 0;
	
	public	SceneLobby() {}

	void Awake()
	{
	}

	void Start()
	{
		StartCoroutine(ResetMemory());
		
		currentState = SceneLobbyState.Scene_Load;
	}

	protected override void Update()
	{
		base.Update();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	private IEnumerator Scene_Load_Enter()
	{
		// Same map selection as in the battle scene: battleMode 0 uses levelName, and other modes
		// use their table row's Resource and BGM.
		if (battleMode == 0)
		{
			operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName);
			yield return operation;
		}
		else
		{
			tblBattleMode = Tm.GetTblBattleMode(battleMode);
			SoundManager.PlayBGM(tblBattleMode.BGM, true);
			operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(tblBattleMode.Resource);
			yield return operation;
		}

		QuerySpawnArea();
		yield return null;
		
		TSingleton<UIManager>.Instance.arena.LoadAsync();
		TSingleton<UIManager>.Instance.option.LoadAsync();
		TSingleton<UIManager>.Instance.agree.LoadAsync();
		TSingleton<UIManager>.Instance.battleWaiting.LoadAsync();
		TSingleton<UIManager>.Instance.store.LoadAsync();
		TSingleton<UIManager>.Instance.inventory.LoadAsync();
		TSingleton<UIManager>.Instance.islandView.LoadAsync();
		TSingleton<UIManager>.Instance.lobbyBattle.LoadAsync();
		TSingleton<UIManager>.Instance.charInfo.LoadAsync();
		TSingleton<UIManager>.Instance.clan.LoadAsync();
		TSingleton<UIManager>.Instance.reward.LoadAsync();
		TSingleton<UIManager>.Instance.reinforce.LoadAsync();
		TSingleton<UIManager>.Instance.charBook.LoadAsync();
		TSingleton<UIManager>.Instance.accountLevelUp.LoadAsync();
		TSingleton<UIManager>.Instance.islandInfo.LoadAsync();
		TSingleton<UIManager>.Instance.popupChest.LoadAsync();
		TSingleton<UIManager>.Instance.charSell.LoadAsync();
		TSingleton<UIManager>.Instance.rankList.LoadAsync();
		TSingleton<UIManager>.Instance.lobby.LoadAsync();

		// first login after, show game notice (once)
		if (GameInfo.isNotFirstLogin == false)
		{
			if (GameInfo.gameNoticeInfo != null)
			{
				UIManager.ShowGameNotice(GameInfo.gameNoticeInfo);
			}
			// The flag is set whether or not a notice exists, so the notice is shown at most once
			// per session.
			GameInfo.isNotFirstLogin = true;
		}
		
		// Pawns are created after effects load and before the spawn manager is initialized.
		EffectManager.LoadEffects();
		RefreshLobbyPawns();
		
		// common
		SyriRelSingleton<SpawnManager>.Instance.Initialize(100);

		// effects
		EffectManager.PrepareEffect();
	
		//	in battle result
		if( GameInfo.battleResultInfo.gotResult )
		{
			// gotResult is cleared before the reward is applied, so a reloaded lobby does not add
			// the same gold and tp again.
			BattleReward reward = GameInfo.battleResultInfo.battleReward;
			GameInfo.battleResultInfo.gotResult = false;
			
			GameInfo.account.gold += reward.gold;
			GameInfo.account.tp += reward.tp;
			
			// tpMax changes only when tp both exceeds it and reaches a higher tier than tierMax.
			// For example, with tp 1200, tpMax 1000 and tierMax 3, a GetTier result of 4 sets
			// tpMax to 1200 and stamps the tier package time.
			if(GameInfo.account.tp > GameInfo.account.tpMax)
			{
				int iPrevMaxTier = GameInfo.account.tierMax;
				int iCurTier = Tm.GetTier(GameInfo.account.tp, false);
				
				if(iPrevMaxTier < iCurTier)
				{
					GameInfo.account.tpMax = GameInfo.account.tp;
					
					LocalInfo.setTierPackageDayTime(System.DateTime.Now);
				}
			}
		}
		
		if(TSingleton<UIManager>.Instance.loader.IsVisible() == true)
		{
			UILoader uiLoader = TSingleton<UIManager>.Instance.loader.GetComponent<UILoader>();
			uiLoader.ShowProgressBar(true);
			uiLoader.SetText( Tm.Text("T_UI_LOADER_LOADING"));
			while(true)
			{
				uiLoader.SetProgressValue(SyriRelSingleton<Storage>.Instance.progress);
				if(SyriRelSingleton<Storage>.Instance.isDone == true)
					break;
				yield return null;
			}
		}
		else
		{
			while(SyriRelSingleton<Storage>.Instance.isDone == false)
				yield return null;
		}
		
		// With the loader up, the lobby first fades out. With tutorials on, it fades back in and
		// goes straight into the BattleMode.First game; otherwise it shows the lobby UI and fades
		// in.
		if( TSingleton<UIManager>.Instance.loader.IsVisible() )
		{
			UIManager.Fade(FadeType.Out, 0.5f);
			yield return new WaitForSeconds(0.5f);
			if(LocalInfo.tutorials)
			{		
				BattleMode _battleMode = BattleMode.First;
				UIManager.Fade(FadeType.In, 0.5f);
				yield return new WaitForSeconds(0.5f);
				TSingleton<UIManager>.Instance.loader.Hide();
				TSingleton<UIManager>.Instance.lobbyBattle.GetComponent<UILobbyBattle>().GoGame(_battleMode);				
			}
			else
			{				
				TSingleton<UIManager>.Instance.loader.Hide();
				TSingleton<UIManager>.Instance.lobby.Show();
				UIManager.Fade(FadeType.In, 0.5f);
				yield return new WaitForSeconds(0.5f);
			}
		}
		else
		{					
			TSingleton<UIManager>.Instance.lobby.Show();
			UIManager.Fade(FadeType.In, 0.5f);
			yield return new WaitForSeconds(0.5f);
		}
		currentState = SceneLobbyState.Play;		
	}

	private void Play_Update()
	{		
		ProcessDebugInput();
		
		ProcessLobbyInput();
	}

	private bool ProcessLobbyInput()
	{
		// Taps over UI, or while UICamera counts active input sources, never reach the world.
		if (UICamera.isOverUI == true || UICamera.CountInputSources() > 0)
			return false;

		bool ret = false;

		// The else-if chain lets a single tap trigger only the first handler that claims it.
		// Island and ground taps also close the skill info, and any handled tap hides the level
		// tip.
		if (ProcessPickingIsland() == true)
		{
			if (TSingleton<UIManager>.Instance.lobby != null)
			{
				UI_Lobby lobby = TSingleton<UIManager>.Instance.lobby.GetComponent<UI_Lobby>();
				lobby.OffSkillInfo();
			}

			ret = true;
		}
		else if(ProcessTouchChar() == true)
		{
			ret = true;
		}
		else if (ProcessTouchGround() == true)
		{
			if (TSingleton<UIManager>.Instance.lobby != null)
			{
				UI_Lobby lobby = TSingleton<UIManager>.Instance.lobby.GetComponent<UI_Lobby>();
				lobby.OffSkillInfo();
			}

			ret = true;
		}

		if (ret == true)
		{
			if (TSingleton<UIManager>.Instance.lobby != null)
			{
				UI_Lobby lobby = TSingleton<UIManager>.Instance.lobby.GetComponent<UI_Lobby>();
				lobby.Lv_Tip_Off();
			}

			return true;
		}

		return false;
	}



	public void RefreshLobbyPawns()
	{
		// Existing pawns are cleared first, so repeated calls rebuild the lobby set instead of
		// adding to it.
		TSingleton<PawnManager>.Instance.Reset();
		
		// deck slot
		List<int> chars = new List<int>();
		// Collects character indices from all decks in order, skipping repeats. For example, decks
		// [3,5] and [5,7] give [3,5,7].
		for (int i = 0; i < GameInfo.account.deckInv.decks.Count; i++)
		{
			List<int> _deck = GameInfo.account.deckInv.decks[i];
			for (int k = 0; k < _deck.Count; k++)
			{	
				if (chars.Contains(_deck[k]))
				{
					continue;
				}

				chars.Add(_deck[k]);
			}
		}

		// Owned characters not in any deck are appended only if LocalInfo marks them as new. With
		// [3,5,7] and a new slot 9, the list becomes [3,5,7,9].
		foreach (CharSlot item in GameInfo.account.charInv.slots.Values)
		{
			if(chars.Contains(item.index))
			{
				continue;
			}
			
			if(!LocalInfo.IsNewChar(item.index))
			{
				continue;
			}


			chars.Add(item.index);
		}

		// Indices with no matching slot are skipped instead of creating a pawn.
		for (int i = 0; i < chars.Count; i++)
		{
			CharSlot slot = GameInfo.account.charInv.GetCharSlot(chars[i]);
			if (slot == null)
			{
				continue;
			}

			TSingleton<PawnManager>.Instance.CreateLobbyPlayer(slot, null);
		}
	}

	private bool ProcessPickingIsland()
	{
		// Each touch handler repeats the same guards: no UI hit, an active islandView object, and
		// a left-button release in this frame.
		if (UICamera.isOverUI == true || UICamera.CountInputSources() > 0)
			return false;

		// this is for safe only
		// actually is should be check in chharinfo popup show/hide action
		if(TSingleton<UIManager>.Instance.islandView.gameObject != null  && TSingleton<UIManager>.Instance.islandView.gameObject.activeSelf == false)
			return false;


		if (Input.GetMouseButtonUp(0) == false)
			return false;

		// Picking on the ground layer has to hit an object tagged Island that carries a
		// PawnIsland.
		int layerMask = 1 << Defines.layerGround;
		GameObject picking = Util.GetPicking(layerMask);
		if (picking == null)
			return false;

		if (picking.CompareTag("Island") == false)
			return false;

		// island fsm
		PawnIsland island = picking.GetComponent<PawnIsland>();
		if (island == null)
			return false;

		// An island without a state gets one before its state is passed to the info popup.
		if (island.currentState == null)
			island.RefreshState();

		// 아전에서 튜토리얼을 진행하지 못하게하자
		UI_Lobby ui_lobby = TSingleton<UIManager>.Instance.lobby.GetComponent<UI_Lobby>();
		// When the lobby UI disallows island touch, the tap is not claimed, so the touch-char and
		// ground handlers still get it.
		if(ui_lobby != null)
			if(ui_lobby.touchIsland == false)
				return false;
		
		TSingleton<UIManager>.Instance.islandInfo.Show((PawnIslandFsmState)island.currentState);
		return true;
	}

	private bool ProcessTouchGround()
	{
		if (UICamera.isOverUI == true || UICamera.CountInputSources() > 0)
			return false;

		// this is for safe only
		// actually is should be check in chharinfo popup show/hide action
		if(TSingleton<UIManager>.Instance.islandView.gameObject != null  && TSingleton<UIManager>.Instance.islandView.gameObject.activeSelf == false)
			return false;
		
		if (Input.GetMouseButtonUp(0) == false)
			return false;
		
		// Ground taps within 0.5 s of the last spawn are ignored.
		if (Time.time - lastCreateTime < 0.5f)
			return false;
		
		// try spawn Npc
		List<TblSpawn> spawnList = Tm.GetTblSpawnList(battleMode);
		// No spawn table for the current mode means no NPC, and the tap falls through unclaimed.
		if (spawnList == null || spawnList.Count <= 0)
			return false;

		int iLayer = 1 << Defines.layerGround | 1 << Defines.layerGround;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit2D hit = Physics2D.GetRayIntersection(ray, float.MaxValue, iLayer);
		if (hit.collider == null)
			return false;

		GameObject picking = hit.collider.gameObject;		
		if(picking == null)
			return false;

		if (picking.layer == Defines.layerBound)
			return false;


		Vector3 point = hit.point;
		// Random.Range with int arguments excludes the upper bound, so the angle is 0 to 359
		// degrees.
		Quaternion ang = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
		// create npc
		int index = UnityEngine.Random.Range(0, spawnList.Count);
		// Index is 0 to Count-1; with three entries it is 0, 1 or 2.
		TblSpawn tblSpawn = spawnList[index];

		TSingleton<PawnManager>.Instance.CreateNpc(point, ang, tblSpawn.NpcID);
		
		lastCreateTime = Time.time;
		
		return true;
	}

	private bool ProcessTouchChar()
	{
		if (UICamera.isOverUI == true || UICamera.CountInputSources() > 0)
			return false;

		// this is for safe only
		// actually is should be check in chharinfo popup show/hide action
		if(TSingleton<UIManager>.Instance.islandView.gameObject != null  && TSingleton<UIManager>.Instance.islandView.gameObject.activeSelf == false)
			return false;
		
		if (Input.GetMouseButtonUp(0) == false)
			return false;

		if (Time.time - lastCharTouchTime < 0.5f)
			return false;

		int layerMask = 1 << Defines.layerTouchCollider;
		GameObject picking = Util.GetPickingFromAll(layerMask);
		if (picking == null)
			return false;
		
		// The touch collider is expected on a child object whose parent carries the PawnFsm.
		GameObject root = picking.transform.parent.gameObject;
		if (root == null)
			return false;
		
		PawnFsm fsm = root.GetComponent<PawnFsm>();
		if (fsm == null)
			return false;
		
		if (fsm.owner == null)
			return false;
		

			Pawn pawn = fsm.owner;

		// Only pawns that report IsUser react; other pawns leave the tap unclaimed.
		if (pawn.IsUser() == false)
			return false;

		// The skill info panel is shown only when the skill actually starts and the lobby UI is
		// visible.
		if (pawn.BeginSkill(pawn.tblChar.SkillIndex) == true)
		{
			if (TSingleton<UIManager>.Instance.lobby.IsVisible() == true)
			{
				UI_Lobby lobby = TSingleton<UIManager>.Instance.lobby.GetComponent<UI_Lobby>();
				lobby.ShowSkillInfo(pawn.tblChar);
			}
		}

		// The cooldown stamp and the true return happen even when BeginSkill fails, so the tap
		// still counts as handled.
		lastCharTouchTime = Time.time;
		return true;
	}
}
