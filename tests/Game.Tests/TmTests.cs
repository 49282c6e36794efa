/*
 * Tests for the Tm data tables and for the LocalInfo and GameInfo state. Each test begins by
 * pointing Application.persistentDataPath at a temp folder. Most tests then load every table
 * synchronously before checking lookups, tier and score thresholds and row filters. The LocalInfo
 * test and the GameInfo test write values, call Engine.Clear or the reset methods, and check which
 * values remain.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

public class TmTests
{
	class Host : MonoBehaviour
	{
	}

	static void Begin()
	{
		Engine.Clear();
		// Anything the code under test writes through persistentDataPath lands in a temp
		// subfolder; the folder is created so those writes have somewhere to go.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "tmtests");
		Directory.CreateDirectory(Application.persistentDataPath);
	}

	static void LoadAll()
	{
		Begin();
		IEnumerator e = Tm.LoadAll();
		// Draining the enumerator runs every loading step at once, with no frame loop, so the
		// tables are ready when LoadAll returns.
		while (e.MoveNext()) { }
	}

	[Fact]
	public void Texts_load_in_intro_then_loader_and_a_missing_key_shows_itself()
	{
		Begin();
		// Reset puts completed back to false so the two-stage load can be watched from the start.
		TSingleton<Tm>.Instance.Reset();
		Assert.False(Tm.completed);
		Tm.LoadLocalText();
		Assert.True(Tm.completed);
		Assert.Equal("Disconnected from the server.", Tm.Text("T_UI_DISCONNECTED"));
		// Only the local texts are in place here, so a key they lack comes back as the key itself.
		Assert.Equal("T_UI_LOADER_LOADING", Tm.Text("T_UI_LOADER_LOADING"));

		Tm.LoadText();
		// Run as a coroutine on a host component, the load finishes over engine frames: completed
		// is still false right after starting, and Engine.Run waits up to one second for it.
		new GameObject().AddComponent<Host>().StartCoroutine(Tm.LoadAll());
		Assert.False(Tm.completed);
		Assert.True(Engine.Run(() => Tm.completed, 1f));
		Assert.Equal("Loading...", Tm.Text("T_UI_LOADER_LOADING"));
		Assert.Equal("NO_SUCH_KEY", Tm.Text("NO_SUCH_KEY", false));
		Assert.Equal("Solo", Tm.GetTblBattleMode(2).GetName());
	}

	[Fact]
	public void Tier_is_the_highest_whose_point_is_reached_and_pre_tier_is_kept()
	{
		LoadAll();
		Assert.Equal(4, Tm.tblReaderTier.maxTier);
		// Points below the tier 2 threshold of 100 give tier 1. Passing false lets -5 give 0
		// instead, while 599 still gives tier 3, whose point is 300. Any score from 600 up stays
		// at maxTier 4.
		Assert.Equal(1, Tm.GetTier(-5));
		Assert.Equal(0, Tm.GetTier(-5, false));
		Assert.Equal(1, Tm.GetTier(99));
		Assert.Equal(2, Tm.GetTier(100));
		Assert.Equal(3, Tm.GetTier(599, false));
		Assert.Equal(4, Tm.GetTier(600));
		Assert.Equal(4, Tm.GetTier(99999));
		Assert.Equal(300, Tm.GetTblTier(3).TierPoint);

		// The value set here is read back after Engine.Clear, so it has to outlive that call.
		Tm.SetPreTier(3);
		Engine.Clear();
		Assert.Equal(3, Tm.GetPreTier());
	}

	[Fact]
	public void Score_index_gold_and_reward_characters()
	{
		LoadAll();
		var r = Tm.tblReaderBattleScore;
		// For mode 2 the index steps up at 500 and again by 3000. Mode 6 stays at index 0 even at
		// 5000 and pays no gold.
		Assert.Equal(0, r.GetIndex(2, 499));
		Assert.Equal(1, r.GetIndex(2, 500));
		Assert.Equal(2, r.GetIndex(2, 2999));
		Assert.Equal(3, r.GetIndex(2, 3000));
		Assert.Equal(0, r.GetIndex(6, 5000));
		Assert.Equal(100, r.GetGold(2, 2));
		Assert.Equal(0, r.GetGold(6, 1));
		Assert.Null(r.GetTable(2, 0));

		// Three grade 1 picks are drawn from the mode 4, index 3 reward table, and every pick has
		// to be character 1 or 2.
		var chars = Tm.tblReaderChar.GetGradeRandomCharIndex(1, r.GetTable(4, 3));
		Assert.Equal(3, chars.Count);
		Assert.All(chars, c => Assert.Contains(c, new[] { 1, 2 }));
		Assert.Equal(6, Tm.tblReaderChar.GetPlayerList().Count);
	}

	[Fact]
	public void Rows_by_mode_and_index()
	{
		LoadAll();
		var lobby = Tm.GetTblSpawnList(100);
		Assert.Equal(2, lobby.Count);
		Assert.All(lobby, s => Assert.True(Tm.GetTblChar(s.NpcID).Npc));
		Assert.Single(Tm.GetTblSpawnList(1));
		// A mode with no spawn rows gives null, not an empty list.
		Assert.Null(Tm.GetTblSpawnList(5));

		Assert.Equal("lobby", Tm.GetTblBattleMode(100).Resource);
		Assert.Equal(BattleResultType.Tutorial, Tm.GetTblBattleMode((int)BattleMode.First).BattleResultType);
		// Every BattleResultType has to be used by at least one of modes 1, 2, 3, 4 and 6.
		foreach (BattleResultType t in System.Enum.GetValues(typeof(BattleResultType)))
			Assert.Contains(new[] { 1, 2, 3, 4, 6 }, m => Tm.GetTblBattleMode(m).BattleResultType == t);

		Assert.Equal(3, Tm.GetTblChar(3).tblSkill.Index);
		Assert.Equal(20, Tm.GetMaxCharLevel(CharRarity.Epic));
		Assert.Null(Tm.GetTblItem(99));
		// Buff rows are looked up by the numeric value of their AffectType; None is skipped.
		foreach (AffectType t in System.Enum.GetValues(typeof(AffectType)))
			if (t != AffectType.None)
				Assert.Equal(t, Tm.GetTblBuff((int)t).AffectType);
	}

	[Fact]
	public void LocalInfo_survives_an_engine_restart()
	{
		Begin();
		// Clearing the prefs first means the account check and the true sound, music and tutorial
		// flags below are the defaults.
		PlayerPrefs.DeleteAll();
		Assert.False(LocalInfo.hasAccountInfo());
		Assert.True(LocalInfo.soundOn);
		Assert.True(LocalInfo.musicOn);
		Assert.True(LocalInfo.tutorials);

		var day = new System.DateTime(2024, 5, 1, 10, 0, 0);
		LocalInfo.playAgree = true;
		LocalInfo.accountId = "acc1";
		LocalInfo.loginType = LoginType.Google;
		LocalInfo.soundOn = false;
		LocalInfo.tutorials = false;
		LocalInfo.SetNewChar(3, true);
		LocalInfo.setTierPackageDayTime(day);
		// Every value written above is read back after this call. musicOn was never written, so it
		// stays at its default of true, and only character 3 was marked new.
		Engine.Clear();

		Assert.True(LocalInfo.playAgree);
		Assert.True(LocalInfo.hasAccountInfo());
		Assert.Equal("acc1", LocalInfo.accountId);
		Assert.Equal(LoginType.Google, LocalInfo.loginType);
		Assert.False(LocalInfo.soundOn);
		Assert.True(LocalInfo.musicOn);
		Assert.False(LocalInfo.tutorials);
		Assert.True(LocalInfo.IsNewChar(3));
		Assert.False(LocalInfo.IsNewChar(4));
		Assert.Equal(day, LocalInfo.tierPackageDayTime);
	}

	[Fact]
	public void GameInfo_server_clock_and_clears()
	{
		Begin();
		// Setting the server clock one hour ahead makes a time ten seconds past that moment
		// measure about ten seconds. The range of 9 to 11 allows for the real clock moving between
		// the two Now calls.
		GameInfo.server.SetServerTime(System.DateTime.Now.AddHours(1));
		Assert.InRange(GameInfo.server.CalcPeriod(System.DateTime.Now.AddHours(1).AddSeconds(10)), 9f, 11f);

		GameInfo.account.gold = 5;
		GameInfo.battleInfo.battleMode = 2;
		GameInfo.battleResultInfo.gotResult = true;
		// ClearBattleInfos resets battleInfo but leaves battleResultInfo.gotResult set. Reset then
		// clears the account and the result as well.
		GameInfo.ClearBattleInfos();
		Assert.Equal(0, GameInfo.battleInfo.battleMode);
		Assert.True(GameInfo.battleResultInfo.gotResult);
		GameInfo.Reset();
		Assert.Equal(0, GameInfo.account.gold);
		Assert.False(GameInfo.battleResultInfo.gotResult);
		// After Reset the period is measured against local time again, so the one-hour server
		// offset is gone.
		Assert.InRange(GameInfo.server.CalcPeriod(System.DateTime.Now.AddSeconds(10)), 9f, 11f);
	}
}
