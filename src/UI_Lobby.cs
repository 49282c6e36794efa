/*
 * Shows the lobby and keeps the island view up only while the lobby is shown, toggles the skill
 * tip and the level tip, and opens the battle and character book screens from its buttons.
 */
using UnityEngine;

// The lobby screen; the island view shows with it.
public class UI_Lobby : UIBase
{
	public bool touchIsland = true;
	public GameObject goSkillInfo;
	public UISprite sprSkillInfo;
	public UILabel lblSkillInfo;
	public GameObject goLvTip;
	public GameObject goToggles;

	public override void OnShow(object custom)
	{
		base.OnShow(custom);
		// The island view is shown after the base show and hidden before the base hide, so it
		// never outlives the lobby.
		TSingleton<UIManager>.Instance.islandView.Show();
	}

	public override void OnHide(object custom)
	{
		TSingleton<UIManager>.Instance.islandView.Hide();
		base.OnHide(custom);
	}

	public void ShowSkillInfo(TblChar tblChar)
	{
		goSkillInfo.SetActive(true);
		lblSkillInfo.text = tblChar.GetCharName();
		// tblChar.tblSkill must be set, because the icon name is read from it.
		sprSkillInfo.spriteName = tblChar.tblSkill.IconName;
	}

	public void OffSkillInfo()
	{
		goSkillInfo.SetActive(false);
	}

	public void Lv_Tip_Off()
	{
		goLvTip.SetActive(false);
	}

	public void OnButton_Battle()
	{
		TSingleton<UIManager>.Instance.lobbyBattle.Show();
	}

	public void OnButton_CharBook()
	{
		TSingleton<UIManager>.Instance.charBook.Show();
	}

	public void RefreshToggle(bool on)
	{
		// Every toggle button is enabled or disabled together; Util adds a UIButton to goToggles
		// if it has none.
		Util.SetButtonEnable(goToggles, on);
	}
}
