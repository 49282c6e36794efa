/*
 * Drives a battle scene through a chain of states. Start enters Scene_Load, whose coroutine loads
 * the map and moves to Resources_Load. Resources_Load loads battle UI and effects, creates the
 * local player unless the battle info marks it dead, waits for storage and sends the battle-ready
 * message. The flow then splits: Wait_Alive fades out and plays the player's spawn, while
 * Wait_Dead parks the camera and may show revival, and both then reach Play. Pawns queued in
 * GameInfo.battleInfo.makePawnInfos are created both during loading and on every Play frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;

public class SceneGame : SceneBase
{
	/// <summary>
	/// Set only by OnCompletedSpawnPlayer; Wait_Alive_Enter polls it so Play starts only after the
	/// player's spawn playback has finished.
	/// </summary>
	bool donePlayerSpawnDirection = false;

	public	SceneGame() {}

	void Awake()
	{
	}

	void Start()
	{
		StartCoroutine(ResetMemory());
		
		// regular 1
		currentState = SceneGameState.Scene_Load;
	}

	/// <summary>
	/// SceneManager calls this on the outgoing scene before destroying its component, so the two
	/// battle-only UIs and the battle infos are released before the next scene starts.
	/// </summary>
	public override void Destroy()
	{
		TSingleton<UIManager>.Instance.battleWaiting.Destroy();
		TSingleton<UIManager>.Instance.battleResult_ver2.Destroy();
		GameInfo.ClearBattleInfos();

		// clear base
		base.Destroy();
	}

	private IEnumerator Scene_Load_Enter()
	{
		// battleMode 0 loads the scene named by levelName. Any other value looks up that mode's
		// table row, starts its BGM with the looping flag set, and loads the scene named in the
		// row's Resource field.
		if( battleMode == 0 )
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
		
		// Runs only after the async load has completed, so the spawn-area query sees the newly
		// loaded map.
		QuerySpawnArea();
		currentState = SceneGameState.Resources_Load;

		yield break;		
	}
	
	private IEnumerator Resources_Load_Enter()
	{
		// camera
		Camera.main.cullingMask &= ~(1 << Defines.layerMonopoly);

		// Removed pawns are cleared before hiding triggers are gathered and the spawn manager is
		// set up for the current battle mode.
		TSingleton<PawnManager>.Instance.ClearRemovedPawn();
		
		// regular 2
		SyriRelSingleton<SceneManager>.Instance.GatherMapObjectsInfo();
		SyriRelSingleton<SpawnManager>.Instance.Initialize(GameInfo.battleInfo.battleMode);
		EffectManager.LoadEffects(true);
		TSingleton<UIManager>.Instance.revival.LoadAsync();
		TSingleton<UIManager>.Instance.stage.LoadAsync();
		TSingleton<UIManager>.Instance.battleResult_ver2.LoadAsync();
		TSingleton<UIManager>.Instance.result.LoadAsync();
		TSingleton<UIManager>.Instance.tutorials.LoadAsync();

		// ui
		TSingleton<UIManager>.Instance.battle.Show();
		
		// effects
		EffectManager.PrepareEffect();
		
		// regular 3
		if( GameInfo.battleInfo.dead == false )
		{			
			PawnInfo pawnInfo = GameInfo.CreatePlayerPawnInfo();
			TSingleton<PawnManager>.Instance.CreatePlayer (GameInfo.battleInfo.sid, GameInfo.account.nick, GameInfo.battleInfo.initialPos, GameInfo.battleInfo.initialAngle, pawnInfo, GameInfo.battleInfo.initialBuffs ,true);
			// Cleared once the player exists, so the same initial buffs are not handed to a later
			// creation.
			GameInfo.battleInfo.initialBuffs = null;
		}
		// Creates pawns that were queued while the map was loading, before the wait on storage.
		ProcessEnterPawn();

		// With the loader visible, the progress bar follows Storage.progress each frame until
		// isDone. Otherwise the coroutine waits for isDone without drawing anything.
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
		// send battle info
		SyriRelNetBase<NetBattle>.Instance.Send_BattleReady();
		
		// A dead player skips the readiness waits, because no player pawn was created above.
		if(GameInfo.battleInfo.dead)
		{
			currentState = SceneGameState.Wait_Dead;	
		}
		else
		{
			// wait for player created
			while (TSingleton<PawnManager>.Instance.player == null || TSingleton<PawnManager>.Instance.player.ready == false)
			{
				// Waits until the player pawn exists and reports ready; the skill buttons are
				// reset only after this.
				yield return null;
			}
			
			if (TSingleton<UIManager>.Instance.battle != null)
			{
				UIBattle ui = TSingleton<UIManager>.Instance.battle.GetComponent<UIBattle>();
				if (ui != null)
				{
					ui.ResetSkillButtons();
				}
			}
			
			// A second gate: the player must also be battleReady before Wait_Alive begins.
			while ( TSingleton<PawnManager>.Instance.player.battleReady == false )
			{
				yield return null;
			}
				
			currentState = SceneGameState.Wait_Alive;
		}
		
	}
		
	private IEnumerator Wait_Alive_Enter()
	{		
		// The callback runs when the fade-out ends and starts the spawn playback. The playback's
		// completion sets donePlayerSpawnDirection, so this loop ends only after both steps.
		UIManager.Fade(FadeType.Out, 1f, OnCompletedPlayerAfterFadeOut);		
		while (donePlayerSpawnDirection == false)
		{
			yield return null;
		}
		
		GameInfo.battleInfo.doneLoading = true;
		currentState = SceneGameState.Play;
	}
	
	private void OnCompletedPlayerAfterFadeOut()
	{
		TSingleton<UIManager>.Instance.battleWaiting.Hide();
		TSingleton<UIManager>.Instance.loader.Hide();

		Pawn player = TSingleton<PawnManager>.Instance.player;		
		// The handler is registered before PlayCreateMine, so the completion of this playback
		// reaches OnCompletedSpawnPlayer.
		player.fsm.fnCompletedSpawn = OnCompletedSpawnPlayer;		
		player.fsm.PlayCreateMine();

		TraceCamera2D traceCamera = Util.AddComponent<TraceCamera2D>(Camera.main.gameObject);
		if (traceCamera != null)
		{
			traceCamera.target = player.transform;
		}
		
		// The zoom comes from the Camera value in the player's growth table.
		Camera.main.orthographicSize = player.parameterBox.tblGrowth.Camera;

		SyriRelSingleton<SceneManager>.Instance.current.BeginOverlayCamera(player.transform);
	}
	
	private void OnCompletedSpawnPlayer(Pawn pawn)
	{
		donePlayerSpawnDirection = true;
	}

	private IEnumerator Wait_Dead_Enter()
	{
		UIManager.Fade(FadeType.Out, 1f);
		yield return new WaitForSeconds(1f);

		// hide battle waiting ui
		TSingleton<UIManager>.Instance.battleWaiting.Hide();
		TSingleton<UIManager>.Instance.loader.Hide();

		// fake player position
		Vector3 pos = Vector3.zero;
		// Only x and y move to the origin; z keeps the camera's existing depth.
		pos.z = Camera.main.transform.position.z;
		Camera.main.transform.position = pos;
			
		// if revival enabled then wait for revival handling
		if (GameInfo.battleInfo.CanRevive() == true)
		{
			TSingleton<UIManager>.Instance.revival.Show();
		
			// While the panel is shown, this waits as long as it is both visible and loading, and
			// it stops once either becomes false.
			while (TSingleton<UIManager>.Instance.revival.IsVisible() == true && TSingleton<UIManager>.Instance.revival.isLoading == true)
				yield return null;
		}
		
		// Play is entered only from the fade-in callback, so the state changes after the fade has
		// completed.
		UIManager.Fade(FadeType.In, 1f, delegate()
		{
			// reset block
			GameInfo.battleInfo.doneLoading = true;
		
			// change state
			currentState = SceneGameState.Play;
		});
	}
	
	private IEnumerator Play_Enter()
	{
		UIManager.BlockScreen(false);
		// Only the BattleMode.First battle shows the touch tutorial text.
		if(battleMode == (int)BattleMode.First)
			TSingleton<UIManager>.Instance.tutorials.Show(Tm.Text("T_TUTORIALS_TOUCH"));
		yield break;
	}
	
	private void Play_Update()
	{
		// Pawns queued during play are created on the next frame.
		ProcessEnterPawn();
		
		ProcessDebugInput();
		
		if (ProcessPlayerInput() == true)
		{
			return;
		}
	}

	private IEnumerator Play_Exit()
	{
		yield break;
	}

	private void ProcessEnterPawn()
	{
		// An empty queue returns at once. Every queued MakePawnInfo, NPC or not, goes to
		// PawnManager.CreateOther. The list is cleared afterwards, so no entry is created twice
		// across frames.
		if (GameInfo.battleInfo.makePawnInfos.Count <= 0)
			return;

		MakePawnInfo makePawnInfo = null;
		
		for (int i = 0; i < GameInfo.battleInfo.makePawnInfos.Count; ++i)
		{
			makePawnInfo = GameInfo.battleInfo.makePawnInfos[i];
			
			if (makePawnInfo.pawnInfo.pawnType == PawnType.Npc)
			{
				TSingleton<PawnManager>.Instance.CreateOther(makePawnInfo);
			}
			else
			{
				TSingleton<PawnManager>.Instance.CreateOther(makePawnInfo);
			}
		}

		GameInfo.battleInfo.makePawnInfos.Clear();
	}
}
