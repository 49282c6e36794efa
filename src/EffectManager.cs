/*
 * Collects the effect names in the buff table, then loads their prefabs from Resources under
 * "Effect/", caches them and instantiates them under a parent. LoadEffects has to run before
 * PrepareEffect, which fills the cache ahead of use; Play loads a prefab on demand if it is not
 * cached yet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class EffectManager
{
	static List<string> names = new List<string>();
	static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

	// The effects a scene uses are the buffs' effects.
	public static void LoadEffects(bool battle = false)
	{
		// Each call rebuilds the list from scratch; the battle flag does not change what is
		// collected.
		names.Clear();
		foreach (TblBuff tblBuff in Tm.buffs)
			if (string.IsNullOrEmpty(tblBuff.Effect1) == false)
				names.Add(tblBuff.Effect1);
	}

	public static void PrepareEffect()
	{
		foreach (string name in names)
			GetPrefab(name);
	}

	static GameObject GetPrefab(string name)
	{
		GameObject prefab;
		// A cached null, or a prefab that has been destroyed, is loaded again.
		if (prefabs.TryGetValue(name, out prefab) == false || prefab == null)
			prefabs[name] = prefab = Resources.Load("Effect/" + name, typeof(GameObject)) as GameObject;
		return prefab;
	}

	public static void Play(string name, Vector3 pos, Vector3 scale, GameObject parent, Action<GameObject> onLoaded)
	{
		GameObject go = UnityEngine.Object.Instantiate(GetPrefab(name));
		Util.AttachTo(parent, go);
		go.transform.localPosition = pos;
		go.transform.localScale = scale;
		// The callback runs at once, inside this same call.
		onLoaded(go);
	}
}
