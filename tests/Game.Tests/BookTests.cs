/*
 * Headless UI tests of the character book and the battle screen's buff and sonar displays. Begin
 * clears the engine, points saved data at a new temp folder, drains the table-loading coroutine at
 * once, sets the pre-tier and creates an account with the given tp and an owned level 4 character
 * in slot 3. Open reaches the book through the lobby button from the inventory, and Slot, Lit and
 * Selected read slots and their state straight from the UI tree, so the assertions follow the
 * book's layout and timing.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BookTests
{
	static UIManager UI => UIManager.Instance;

	static void Begin(int preTier, int tp)
	{
		Engine.Clear();
		Application.persistentDataPath = Path.GetTempPath() + "book" + System.Guid.NewGuid();
		// Each MoveNext runs one more step of the loading coroutine, so every table is loaded
		// before Begin returns.
		for (IEnumerator e = Tm.LoadAll(); e.MoveNext();) { }
		Tm.SetPreTier(preTier);
		GameInfo.account = new AccountInfo { tp = tp, level = 2 };
		GameInfo.account.charInv.slots[3] = new CharSlot { index = 3, level = 4 };
	}

	static UICharBook Open()
	{
		UI.inventory.Show();
		UI.lobby.GetComponent<UI_Lobby>().OnButton_CharBook();
		return UI.charBook.GetComponent<UICharBook>();
	}

	/// <summary>
	/// Tier 0 slots are direct children of t; a tier n slot sits under the first child of child
	/// n-1, so Slot(t, 2, 0) is t.GetChild(1).GetChild(0).GetChild(0).
	/// </summary>
	static UICharBookSlot Slot(Transform t, int tier, int i) =>
		(tier == 0 ? t : t.GetChild(tier - 1).GetChild(0)).GetChild(i).GetComponent<UICharBookSlot>();

	/// <summary>
	/// A slot counts as lit only when its icon has full red, its skill icon shows and its button is
	/// enabled.
	/// </summary>
	static bool Lit(UICharBookSlot s) =>
		s.sprIcon.color.r == 1f && s.m_SkillIcon.gameObject.activeSelf && s.GetComponent<UIButton>().isEnabled;

	static bool Selected(UICharBookSlot s) =>
		s.lblInfo.transform.parent.gameObject.activeSelf && s.m_useSkillIcon.gameObject.activeSelf;

	[Fact]
	public void Book_lays_out_selects_shows_info_and_exits()
	{
		Begin(2, 100);
		var book = Open();
		Transform t = book.uiTable.transform;
		UICharBookSlot a = Slot(t, 1, 0), b = Slot(t, 1, 1), c = Slot(t, 2, 0), d = Slot(t, 3, 0);
		// The first two tier 1 slots and the first slots of tiers 2 and 3 hold indices 1, 2, 3 and
		// 4; with pre-tier 2 the tier 3 slot stays dark.
		Assert.Equal("1234", "" + a.index + b.index + c.index + d.index);
		Assert.True(Lit(a) && Lit(b) && Lit(c) && !Lit(d) && !UI.inventory.IsVisible());
		Assert.Equal(420, t.GetChild(0).GetChild(1).GetComponent<UISprite>().height);
		// The tier 1 background is 420 high and the tier 2 block sits 420 lower.
		Assert.True(t.GetChild(1).localPosition.y == -420f && !Selected(b) && !a.lblOpenSlot.gameObject.activeSelf);
		var icon = t.GetChild(2).GetChild(2).GetComponent<UISprite>();
		Assert.Equal("icon_tier_3 300 True", icon.spriteName + " " + icon.GetComponentInChildren<UILabel>().text + " " + (icon.color.r < 0.5f));
		t = book.islandTable.transform;
		Assert.True(Lit(Slot(t, 0, 0)) && !Lit(Slot(t, 0, 1)) && Slot(t, 0, 1).lblOpenSlot.gameObject.activeSelf);

		// Use on the same slot twice selects it and then clears the selection.
		book.OnButton_Use(a.gameObject);
		Assert.True(Selected(a));
		book.OnButton_Use(a.gameObject);
		Assert.False(Selected(a));

		book.OnButton_Use(c.gameObject);
		book.OnButton_InfoPopup();
		var info = UI.charInfo.GetComponent<UICharInfo>();
		Assert.Equal("True Pufferfish 4", UI.charInfo.IsVisible() + " " + info.lblName.text + " " + info.lblLevel.text);
		// The first Exit only clears the selection and keeps the book open; the second closes it
		// and shows the inventory again.
		book.OnButton_Exit();
		Assert.True(UI.charBook.IsVisible() && !Selected(c));
		book.OnButton_Exit();
		Assert.True(!UI.charBook.IsVisible() && UI.inventory.IsVisible());
	}

	[Fact]
	public void Tier_rise_lights_slot_by_slot_and_drop_darkens_former_unowned()
	{
		Begin(1, 100);
		Tm.tblReaderChar.rows.Add(new TblChar { Index = 7, Name = "T_CHAR_1", Tier = 2, SkillIndex = 1 });
		var book = Open();
		Transform t = book.uiTable.transform;
		UICharBookSlot c = Slot(t, 2, 0), g = Slot(t, 2, 1);
		Assert.False(Lit(c) || Lit(g));
		// Pre-tier rises from 1 to 2 within 1.1 seconds, then the owned slot c lights with its
		// effect and the added unowned index 7 lights about 0.35 seconds later.
		Assert.True(Engine.Run(() => Tm.GetPreTier() == 2, 1.1f));
		Assert.True(Engine.Run(() => Lit(c), 2.1f));
		Assert.True(c.effectSlot.activeSelf && !Lit(g));
		Assert.True(Engine.Run(() => Lit(g), 0.35f));

		book.OnButton_Exit();
		// With tp at 0 the book reopens fully lit, then the unowned slot darkens within 4 seconds
		// and pre-tier drops back to 1, while owned slot c stays lit.
		GameInfo.account.tp = 0;
		UI.charBook.Show();
		Assert.True(Lit(c) && Lit(g));
		Assert.True(Engine.Run(() => !Lit(g), 4f));
		Assert.True(Lit(c) && !g.effectSlot.activeSelf && Tm.GetPreTier() == 1);
	}

	[Fact]
	public void Book_loaded_in_the_lobby_keeps_its_slots_after_a_battle()
	{
		Begin(1, 100);
		UI.charBook.LoadAsync();
		// The book is loaded in the lobby before the battle scene loads, and its slots must still
		// light when opened afterwards.
		UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("battle");
		Engine.Step();
		Transform t = Open().uiTable.transform;
		Assert.True(Lit(Slot(t, 1, 1)) && Engine.Run(() => Lit(Slot(t, 2, 0)), 4f));
		Assert.Empty(Engine.errors);
	}

	static Pawn Make(float x) =>
		PawnManager.Instance.CreatePlayer("s", "n", new Vector3(x, 1), 0f, new PawnInfo { charIndex = 1 }, null, true);

	/// <summary>
	/// The first Transform found is the mark's own, so Skip(1) leaves the names of its active
	/// descendants.
	/// </summary>
	static string Shown(GameObject mark) =>
		string.Join(" ", mark.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.name));

	[Fact]
	public void Buff_cover_empties_over_time_and_sonar_marks_point_at_pawns()
	{
		Begin(1, 0);
		UI.battle.Show();
		var ui = UI.battle.GetComponent<UIBattle>();

		Pawn player = Make(1), pawn = Make(4);
		player.AddBuff(Tm.GetTblBuff(10), GameInfo.server.ServerNow.AddSeconds(2), "");
		var item = ui.buffTable.GetComponentInChildren<UIBattleBuffItem>();
		var cover = Util.GetComponent<UISprite>(item.gameObject, "spr_cooltime");
		Assert.Equal("icon_buff_10", item.GetComponent<UISprite>().spriteName);
		Engine.Run(() => false, 1f);
		// The buff lasts 2 seconds, so after 1 second half the cover remains; adding it again
		// resets the end, so another second still gives 0.5, and it is removed by about 4 seconds
		// in all.
		Assert.Equal(0.5f, cover.fillAmount, 1);
		player.AddBuff(Tm.GetTblBuff(10), GameInfo.server.ServerNow.AddSeconds(2), "");
		Engine.Run(() => false, 1f);
		Assert.Equal(0.5f, cover.fillAmount, 1);
		Assert.True(Engine.Run(() => ui.buffTable.GetChildList().Count == 0, 2.1f) && Time.time > 3.9f && cover.fillAmount < 0.05f);

		ui.ShowSonar(SonarType.Enemy, true, player, pawn);
		var mark = Util.FindGameObject(ui.gameObject, "goSonar(Clone)");
		// The pawn lies 3 units to the right of the player at the same height, and the mark for
		// that direction is at 270 degrees.
		Assert.Equal(270f, mark.transform.rotation.eulerAngles.z, 2);
		Assert.Equal("spr_enemy spr_target", Shown(mark));
		ui.ShowSonar(SonarType.Infection, false, player, pawn);
		Assert.Equal("spr_infection", Shown(mark));
	}
}
