using System.Collections.Generic;
using UnityEngine;

public class UIBattle : UIBase
{
	public GameObject goFever;
	public UISprite sprSkill;
	public GameObject goSonar;
	public UITable buffTable;
	public UIBattleBuffItem buffItem;
	Dictionary<Pawn, UISonarPoint> sonars = new Dictionary<Pawn, UISonarPoint>();
	Dictionary<AffectType, UIBattleBuffItem> buffs = new Dictionary<AffectType, UIBattleBuffItem>();

	// A mark per tracked pawn, copied from the mark template beside it.
	public void ShowSonar(SonarType type, bool target, Pawn player, Pawn pawn)
	{
		UISonarPoint sonar;
		if (sonars.TryGetValue(pawn, out sonar) == false)
		{
			sonar = sonars[pawn] = new UISonarPoint();
			sonar.Init(Copy(goSonar, goSonar.transform.parent));
		}
		sonar.Set(type, target, player, pawn);
	}

	// An icon per buff type on the player; adding it again while shown extends it.
	public void AddBuff(TblBuff tblBuff, float duration)
	{
		UIBattleBuffItem item;
		if (buffs.TryGetValue(tblBuff.AffectType, out item) == false)
		{
			item = buffs[tblBuff.AffectType] = Copy(buffItem.gameObject, buffTable.transform).GetComponent<UIBattleBuffItem>();
			buffTable.Reposition();
		}
		item.SetData(tblBuff, duration);
	}

	public void RemoveBuff(AffectType type)
	{
		UIBattleBuffItem item;
		if (buffs.TryGetValue(type, out item) == false)
			return;
		buffs.Remove(type);
		item.gameObject.SetActive(false);
		Destroy(item.gameObject);
		buffTable.Reposition();
	}

	static GameObject Copy(GameObject template, Transform parent)
	{
		GameObject go = Instantiate(template);
		go.transform.SetParent(parent, false);
		go.SetActive(true);
		return go;
	}

	// The marks and icons are the battle's: they go when the screen is hidden.
	public override void OnHide(object custom)
	{
		foreach (UISonarPoint s in sonars.Values)
			Destroy(s.goRoot);
		foreach (UIBattleBuffItem b in buffs.Values)
			Destroy(b.gameObject);
		sonars.Clear();
		buffs.Clear();
		base.OnHide(custom);
	}

	public void UIFeverActive(bool active)
	{
		goFever.SetActive(active);
	}

	// The skill button shows the player's skill, ready.
	public void ResetSkillButtons()
	{
		sprSkill.spriteName = TSingleton<PawnManager>.Instance.player.tblChar.tblSkill.IconName;
		sprSkill.fillAmount = 0f;
	}
}
