/*
 * Loads the game's JSON tables from Resources/Table into static lists and readers, and answers row
 * lookups and text keys. LoadAll is a coroutine that spreads the parsing over several frames and
 * ends by merging the Text strings. Texts from LocalText and Text merge into one dictionary. Reset
 * clears only the texts and the completed flag, and leaves the tables loaded.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class Tm : TSingleton<Tm>
{
	/// <summary>
	/// Set false when LoadAll starts and true after any text file is merged, so LoadLocalText alone
	/// also sets it.
	/// </summary>
	public static bool completed;
	public static TblReaderChar tblReaderChar;
	public static TblReaderTier tblReaderTier;
	public static TblReaderBattleScore tblReaderBattleScore;

	static Dictionary<string, string> texts = new Dictionary<string, string>();
	static List<TblSkill> skills;
	public static List<TblBuff> buffs;
	static List<TblItem> items;
	static List<TblBattleMode> modes;
	static List<TblSpawn> spawns;
	static List<TblGrowth> growths;
	static List<TblCharLevelValue> levelValues;
	static Dictionary<CharRarity, int> maxCharLevels;

	public void Reset()
	{
		completed = false;
		texts.Clear();
	}

	public static List<T> LoadTable<T>(string name)
	{
		// Each table file is a JSON array, read as a list of rows.
		return JsonConvert.DeserializeObject<List<T>>(LoadJson(name));
	}

	static string LoadJson(string name)
	{
		return (Resources.Load("Table/" + name) as TextAsset).text;
	}

	static void AddTexts(string name)
	{
		foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, string>>(LoadJson(name)))
			texts[kv.Key] = kv.Value;
		completed = true;
	}

	public static void LoadLocalText()
	{
		AddTexts("LocalText");
	}

	public static void LoadText()
	{
		AddTexts("Text");
	}

	public static IEnumerator LoadAll()
	{
		completed = false;
		tblReaderChar = new TblReaderChar(LoadTable<TblChar>("Char"));
		// The yields split the work so that each frame parses only a few tables.
		yield return null;
		skills = LoadTable<TblSkill>("Skill");
		buffs = LoadTable<TblBuff>("Buff");
		items = LoadTable<TblItem>("Item");
		yield return null;
		modes = LoadTable<TblBattleMode>("BattleMode");
		spawns = LoadTable<TblSpawn>("Spawn");
		tblReaderBattleScore = new TblReaderBattleScore(LoadTable<TblBattleScore>("BattleScore"));
		yield return null;
		tblReaderTier = new TblReaderTier(LoadTable<TblTier>("Tier"));
		growths = LoadTable<TblGrowth>("Growth");
		levelValues = LoadTable<TblCharLevelValue>("CharLevelValue");
		// The max-level file is a JSON object keyed by rarity, not a list of rows.
		maxCharLevels = JsonConvert.DeserializeObject<Dictionary<CharRarity, int>>(LoadJson("MaxCharLevel"));
		LoadText();
	}

	// A missing key gives the key itself; log = false keeps it quiet.
	public static string Text(string key, bool log = true)
	{
		string text;
		if (texts.TryGetValue(key, out text))
			return text;
		if (log)
			Debug.LogWarning("Tm.Text: no key " + key);
		return key;
	}

	public static TblChar GetTblChar(int index)
	{
		return tblReaderChar.Get(index);
	}

	public static TblSkill GetTblSkill(int index)
	{
		// The row lookups are linear searches that return null when no row matches.
		return skills.Find(r => r.Index == index);
	}

	public static TblBuff GetTblBuff(int index)
	{
		return buffs.Find(r => r.Index == index);
	}

	public static TblItem GetTblItem(int index)
	{
		return items.Find(r => r.Index == index);
	}

	public static TblBattleMode GetTblBattleMode(int battleMode)
	{
		return modes.Find(r => r.Index == battleMode);
	}

	public static List<TblSpawn> GetTblSpawnList(int battleMode)
	{
		List<TblSpawn> list = spawns.FindAll(r => r.BattleMode == battleMode);
		// An empty match is returned as null, which SpawnManager takes as nothing to spawn.
		return list.Count > 0 ? list : null;
	}

	public static TblGrowth GetTblGrowth(int index)
	{
		return growths.Find(r => r.Index == index);
	}

	public static TblCharLevelValue GetTblCharLevelValue(int level)
	{
		return levelValues.Find(r => r.Level == level);
	}

	public static int GetMaxCharLevel(CharRarity rarity)
	{
		// A rarity missing from the file throws KeyNotFoundException.
		return maxCharLevels[rarity];
	}

	public static int GetTier(int tp, bool clamp = true)
	{
		return tblReaderTier.GetTier(tp, clamp);
	}

	public static TblTier GetTblTier(int tier)
	{
		return tblReaderTier.Get(tier);
	}

	public static int GetPreTier()
	{
		// The last tier seen is kept in PlayerPrefs and reads as 1 until one is stored.
		return PlayerPrefs.GetInt("preTier", 1);
	}

	public static void SetPreTier(int tier)
	{
		PlayerPrefs.SetInt("preTier", tier);
		// Save writes the preferences at once instead of waiting for the application to quit.
		PlayerPrefs.Save();
	}
}
