/*
 * Runs the waiting screen shown before a battle starts. OnShow fills the title, description and
 * background texture from the current battle mode's table entry. Update runs every frame and turns
 * the gap between the battle's begin time and the server clock into a countdown label. The same
 * Update enables the cancel button only while the battle is still waiting and the battle
 * connection reports connected; pressing it sends a battle exit request.
 */
using UnityEngine;
using System;

public class UIBattleWaiting : UIBase
{
	public UILabel			lblTitle;
	public UILabel			lblDesc;
	public UILabel			lblWaiting;
	public UITexture		texBackground;
	public UIButton			btnWaitingCancel;

	void Start()
	{
		// Hides the arena screen once, when this component first starts.
		TSingleton<UIManager>.Instance.arena.Hide();
	}

	//--------------------------------------------------------------------------
	public override void OnShow(object custom)
	{
		base.OnShow(custom);

		this.lblTitle.text = GameInfo.battleInfo.tblBattleMode.GetName();
		this.lblDesc.text = GameInfo.battleInfo.tblBattleMode.GetDesc();
		this.lblWaiting.text = Tm.Text("T_UI_BATTLE_WAITING_WAIT");

		this.texBackground.mainTexture = Resources.Load(GameInfo.battleInfo.tblBattleMode.TexWaitingBack) as Texture;
	}

	public override void OnHide(object custom)
	{
		// Refreshes the lobby toggle before the base hide runs.
		UIManager.RefreshLobbyToggle(true);

		base.OnHide(custom);
	}

	void Update()
	{
		//开始时间
		if (GameInfo.battleInfo.battleState == BattleState.Waiting)
		{
			// Worked example: a begin time 5.7 s after server time gives 5.7, which FloorToInt
			// shows as 5; at zero or below the plain waiting text replaces the countdown.
			TimeSpan t = (GameInfo.battleInfo.beginTime - GameInfo.server.ServerNow);

			if (t.TotalSeconds > 0)
			{
				this.lblWaiting.text = string.Format(Tm.Text("T_UI_BATTLE_WAITING_WAIT_LEFT"), Mathf.FloorToInt((float)t.TotalSeconds));
			}
			else if (t.TotalSeconds <= 0)
			{
				this.lblWaiting.text = Tm.Text("T_UI_BATTLE_WAITING_WAIT");
			}
		}
		else if (GameInfo.battleInfo.battleState == BattleState.Running)
		{
			// Compares before assigning, so the label is written only once after the state turns
			// to running, not every frame.
			if (this.lblWaiting.text.Equals(Tm.Text("T_UI_BATTLE_WAITING_WAIT")) == false)
			{
				this.lblWaiting.text = Tm.Text("T_UI_BATTLE_WAITING_WAIT");
			}
		}

		//房间退出
		if (GameInfo.battleInfo.battleState == BattleState.Waiting && SyriRelNetBase<NetBattle>.Instance.IsConnected())
		{
			Util.SetButtonEnable(btnWaitingCancel.gameObject, true);
		}
		else
		{
			Util.SetButtonEnable(btnWaitingCancel.gameObject, false);
		}
	}

	//--------------------------------------------------------------------------
	public void OnWaitingCancel()
	{
		SyriRelNetBase<NetBattle>.Instance.Send_BattleExit();
	}
}
