/*
 * Keeps device settings and the stored account in PlayerPrefs. Every setter saves immediately, so
 * a value survives even if the game stops right after it is set. Booleans are stored as the ints 1
 * and 0, and any nonzero int reads as true.
 */
using System;
using UnityEngine;

public static class LocalInfo
{
	static bool GetBool(string key, bool def)
	{
		return PlayerPrefs.GetInt(key, def ? 1 : 0) != 0;
	}

	static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Save();
	}

	public static bool playAgree
	{
		get { return GetBool("playAgree", false); }
		set { SetInt("playAgree", value ? 1 : 0); }
	}

	public static string accountId
	{
		// Empty when no account has been stored; hasAccountInfo treats that as having no account.
		get { return PlayerPrefs.GetString("accountId", ""); }
		set { PlayerPrefs.SetString("accountId", value); PlayerPrefs.Save(); }
	}

	public static LoginType loginType
	{
		// A missing key gives 0, which is LoginType.None.
		get { return (LoginType)PlayerPrefs.GetInt("loginType", 0); }
		set { SetInt("loginType", (int)value); }
	}

	public static bool soundOn
	{
		get { return GetBool("soundOn", true); }
		set { SetInt("soundOn", value ? 1 : 0); }
	}

	public static bool musicOn
	{
		get { return GetBool("musicOn", true); }
		set { SetInt("musicOn", value ? 1 : 0); }
	}

	// The tutorial battle is still to be played.
	public static bool tutorials
	{
		get { return GetBool("tutorials", true); }
		set { SetInt("tutorials", value ? 1 : 0); }
	}

	public static bool hasAccountInfo()
	{
		return !string.IsNullOrEmpty(accountId);
	}

	public static bool IsNewChar(int charIndex)
	{
		// There is one key per character index, for example "newChar7" for index 7;
		// CharInv.SetSlots sets it for characters the account did not hold before.
		return GetBool("newChar" + charIndex, false);
	}

	public static void SetNewChar(int charIndex, bool isNew)
	{
		SetInt("newChar" + charIndex, isNew ? 1 : 0);
	}

	public static DateTime tierPackageDayTime
	{
		// Stored as text holding ticks; with no key stored, 0 ticks gives DateTime.MinValue.
		get { return new DateTime(long.Parse(PlayerPrefs.GetString("tierPackageDayTime", "0"))); }
	}

	public static void setTierPackageDayTime(DateTime time)
	{
		PlayerPrefs.SetString("tierPackageDayTime", time.Ticks.ToString());
		PlayerPrefs.Save();
	}
}
