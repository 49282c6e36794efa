/*
 * Result window that picks its result panel from the battle mode's result type. It fades the
 * background in and counts down from 10 before going back to the lobby.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIBattleResult_ver2 : UIBase {
	public UIBattleResult_Survival uiSurvival;
	public UIBattleResult_Alone_Team uiAlone_Team;
    public UIBattleResult_Quest uiQuest;
    public UISprite m_backGround;

    public UILabel lblTimer;

	int timer = 10;

	public override void OnShow( object custom = null ) {
		base.OnShow( custom );
		SetPanelAnchors( gameObject );
		StartCoroutine( fadeOut() );
		SetInfo();
		StartCoroutine( Waiting() );
    }

    public override void OnHide(object custom = null) {
        base.OnHide( custom );
    }
	
	IEnumerator Waiting()
	{
		timer = 10;
		while(true)
		{
			lblTimer.text = timer.ToString();
			yield return new WaitForSeconds( 1f );
			timer--;
			// After ten one-second waits the count reaches 0 and OnGotoLobby is called.
			if(timer <= 0)
			OnGotoLobby();
		}
	}

	void SetInfo() {
		switch( GameInfo.battleInfo.tblBattleMode.BattleResultType ) {
            case BattleResultType.AI:
			uiQuest.QuestInfo();
		break;
		
        // Solo and tutorial results share AloneInfo.
        case BattleResultType.Solo:
		case BattleResultType.Tutorial:
		uiAlone_Team.AloneInfo();
		break;

        case BattleResultType.Team:
		uiAlone_Team.TeamInfo();
		break;

        case BattleResultType.Survival:
		uiSurvival.SetInfo();
		break;
		}
	}

    IEnumerator fadeOut() {
        float maxAlpha = 150f;
        float curAlpha = 0f;
        while (true) {
            // Alpha climbs 80 units per second toward 150 out of 255. The fade takes about 150 /
            // 80 = 1.9 seconds and ends near 0.59 opacity.
            curAlpha +=  80f * Time.deltaTime;
            m_backGround.color = new Color(0f, 0f, 0f, curAlpha / 255f);
            if (curAlpha >= maxAlpha)
                yield break;
            yield return null;
        }
    }

    public void OnGotoLobby( GameObject btn = null ) {
        GameInfo.topUIEffect = true;
		SyriRelSingleton<SceneManager>.Instance.GotoLobby( false );
		// If a button was passed in, it is hidden after the lobby change starts.
		if( btn != null )
		btn.SetActive( false );
    }
}
