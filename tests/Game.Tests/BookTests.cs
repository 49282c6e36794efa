using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

public class BookTests
{
	static UIManager UI { get { return UIManager.Instance; } }

	static void Begin(int preTier, int tp)
	{
		Engine.Clear();
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "booktests", System.Guid.NewGuid().ToString("N"));
		PlayerPrefs.DeleteAll();
		IEnumerator e = Tm.LoadAll();
		while (e.MoveNext()) { }
		Tm.SetPreTier(preTier);
		GameInfo.account = new AccountInfo { tp = tp, level = 2 };
		GameInfo.account.charInv.slots[3] = new CharSlot { index = 3, level = 4 };
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// The book prefab: tier objects named 1..maxTier+1 (table, backdrop, icon with its point label) and the slot.
	static UICharBook Open()
	{
		UICharBook book = Resources.Load<UICharBook>("UI/UICharBook");
		for (int i = 1; i <= Tm.tblReaderTier.maxTier + 1; i++)
		{
			GameObject tier = Child(book.uiTable.gameObject, i.ToString());
			Child(tier, "table").AddComponent<UITable>().columns = 1;
			Child(tier, "back").AddComponent<UISprite>();
			GameObject icon = Child(tier, "icon");
			icon.AddComponent<UISprite>();
			Child(icon, "point").AddComponent<UILabel>();
		}
		UICharBookSlot slot = Resources.Load<UICharBookSlot>("UI/CharBookSlot");
		slot.gameObject.AddComponent<UIWidget>().height = 140;
		GameObject btnInfo = Child(slot.gameObject, "btnInfo");
		slot.lblInfo.transform.SetParent(btnInfo.transform, false);
		btnInfo.SetActive(false);
		book.goSlot = slot.gameObject;
		UI.inventory.Show();
		UI.lobby.GetComponent<UI_Lobby>().OnButton_CharBook();
		return UI.charBook.GetComponent<UICharBook>();
	}

	static UICharBookSlot Slot(Transform parent, int tier, int i)
	{
		return (tier == 0 ? parent : parent.GetChild(tier - 1).GetChild(0)).GetChild(i).GetComponent<UICharBookSlot>();
	}

	static bool Lit(UICharBookSlot s)
	{
		return s.sprIcon.color.r == 1f && s.m_SkillIcon.gameObject.activeSelf && s.GetComponent<UIButton>().isEnabled;
	}

	[Fact]
	public void Book_from_the_lobby_lays_slots_under_tiers_lit_by_stored_tier_and_islands_by_level()
	{
		Begin(2, 100);
		UICharBook book = Open();
		Transform t = book.uiTable.transform;
		Assert.True(UI.charBook.IsVisible());
		Assert.False(UI.inventory.IsVisible());
		UICharBookSlot a = Slot(t, 1, 0), b = Slot(t, 1, 1), c = Slot(t, 2, 0), d = Slot(t, 3, 0);
		Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { a.index, b.index, c.index, d.index });
		Assert.True(Lit(a) && Lit(b) && Lit(c));
		Assert.False(Lit(d));
		Assert.Equal(-140f, b.transform.localPosition.y);
		Assert.Equal(420, t.GetChild(0).GetChild(1).GetComponent<UISprite>().height);
		UISprite icon3 = t.GetChild(2).GetChild(2).GetComponent<UISprite>();
		Assert.Equal("icon_tier_3", icon3.spriteName);
		Assert.Equal("300", icon3.GetComponentInChildren<UILabel>().text);
		Assert.True(icon3.color.r < 0.5f);
		Assert.Equal(1f, t.GetChild(1).GetChild(2).GetComponent<UISprite>().color.r);
		UICharBookSlot e = Slot(book.islandTable.transform, 0, 0), f = Slot(book.islandTable.transform, 0, 1);
		Assert.True(Lit(e) && !e.lblOpenSlot.gameObject.activeSelf);
		Assert.False(Lit(f));
		Assert.Equal("Island 5", f.lblOpenSlot.text);

		book.OnButton_Use(a.gameObject);
		Engine.Run(() => false, 0.3f);
		Assert.Equal(1.1f, a.transform.localScale.x, 3);
		Assert.True(a.lblInfo.transform.parent.gameObject.activeSelf && a.m_useSkillIcon.gameObject.activeSelf);
		book.OnButton_Use(a.gameObject);
		Engine.Run(() => false, 0.3f);
		Assert.Equal(1f, a.transform.localScale.x);
		Assert.False(a.lblInfo.transform.parent.gameObject.activeSelf || a.m_useSkillIcon.gameObject.activeSelf);

		book.OnButton_Use(c.gameObject);
		book.OnButton_InfoPopup();
		UICharInfo info = UI.charInfo.GetComponent<UICharInfo>();
		Assert.True(UI.charInfo.IsVisible());
		Assert.Equal("Pufferfish", info.lblName.text);
		Assert.Equal("4", info.lblLevel.text);
		book.OnButton_Exit();
		Assert.True(UI.charBook.IsVisible());
		Assert.False(c.lblInfo.transform.parent.gameObject.activeSelf);
		book.OnButton_Exit();
		Assert.False(UI.charBook.IsVisible());
		Assert.True(UI.inventory.IsVisible());
		Assert.Equal(2, Tm.GetPreTier());
	}

	[Fact]
	public void A_tier_change_lights_the_new_tier_slot_by_slot_and_a_drop_darkens_the_former_tiers_unowned()
	{
		Begin(1, 100);
		Tm.tblReaderChar.rows.Add(new TblChar { Index = 7, Name = "T_CHAR_1", Tier = 2, SkillIndex = 1 });
		UICharBook book = Open();
		UICharBookSlot c = Slot(book.uiTable.transform, 2, 0), g = Slot(book.uiTable.transform, 2, 1);
		Assert.False(Lit(c) || Lit(g));
		Assert.True(Engine.Run(() => Tm.GetPreTier() == 2, 1.1f));
		Assert.True(Engine.Run(() => Lit(c), 2.1f));
		Assert.True(c.effectSlot.activeSelf);
		Assert.False(Lit(g));
		Assert.True(Engine.Run(() => Lit(g), 0.35f));

		book.OnButton_Exit();
		GameInfo.account.tp = 0;
		UI.charBook.Show();
		Assert.True(Lit(c) && Lit(g));
		Assert.True(Engine.Run(() => !Lit(g), 4f));
		Assert.False(g.effectSlot.activeSelf);
		Assert.True(Lit(c));
		Assert.Equal(1, Tm.GetPreTier());
	}

	static UIBattle Battle()
	{
		UIBattle ui = Resources.Load<UIBattle>("UI/UIBattle");
		foreach (string n in new[] { "spr_ally", "spr_enemy", "spr_friend", "spr_infection", "spr_target" })
			Child(ui.goSonar, n);
		ui.buffItem.gameObject.AddComponent<UISprite>();
		Child(ui.buffItem.gameObject, "spr_cooltime").AddComponent<UISprite>();
		ui.buffItem.gameObject.SetActive(false);
		UI.battle.Show();
		return UI.battle.GetComponent<UIBattle>();
	}

	static Pawn NewPawn(float x, float y)
	{
		Pawn p = new Pawn();
		p.fsm = new GameObject().AddComponent<PawnFsm>();
		p.fsm.owner = p;
		p.transform.position = new Vector3(x, y, 0);
		return p;
	}

	static bool On(GameObject mark, string name)
	{
		return Util.FindGameObject(mark, name).activeSelf;
	}

	[Fact]
	public void A_sonar_mark_shows_its_type_and_points_from_the_player_to_the_pawn()
	{
		Begin(1, 0);
		UIBattle ui = Battle();
		Pawn player = NewPawn(1, 1), pawn = NewPawn(4, 1);
		ui.ShowSonar(SonarType.Enemy, true, player, pawn);
		GameObject mark = Util.FindGameObject(ui.gameObject, "goSonar(Clone)");
		Assert.Equal(270f, mark.transform.rotation.eulerAngles.z, 2);
		Assert.True(On(mark, "spr_enemy") && On(mark, "spr_target"));
		Assert.False(On(mark, "spr_ally") || On(mark, "spr_friend") || On(mark, "spr_infection"));

		pawn.transform.position = new Vector3(1, 5, 0);
		ui.ShowSonar(SonarType.Infection, false, player, pawn);
		Assert.Equal(0f, mark.transform.rotation.eulerAngles.z, 2);
		Assert.True(On(mark, "spr_infection"));
		Assert.False(On(mark, "spr_enemy") || On(mark, "spr_target"));
		ui.HideSonar(pawn);
		Assert.False(mark.activeSelf);
	}

	[Fact]
	public void A_buff_icon_cover_empties_over_the_buff_time_and_a_repeat_extends_it()
	{
		Begin(1, 0);
		UIBattle ui = Battle();
		ui.AddBuff(Tm.GetTblBuff(4), 2f);
		UIBattleBuffItem item = ui.buffTable.GetComponentInChildren<UIBattleBuffItem>();
		UISprite cover = Util.GetComponent<UISprite>(item.gameObject, "spr_cooltime");
		Assert.Equal("icon_buff_4", item.GetComponent<UISprite>().spriteName);
		Assert.Equal("icon_buff_4", cover.spriteName);
		Engine.Run(() => false, 1f);
		Assert.Equal(0.5f, cover.fillAmount, 1);
		ui.AddBuff(Tm.GetTblBuff(4), 2f);
		Engine.Run(() => false, 1f);
		Assert.Equal(0.5f, cover.fillAmount, 1);
		Assert.Single(ui.buffTable.GetChildList());
		Assert.True(Engine.Run(() => cover.fillAmount <= 0f, 2.1f));
		Assert.True(Time.time > 3.9f);
		ui.RemoveBuff(AffectType.Fever);
		Assert.Empty(ui.buffTable.GetChildList());
	}
}
