/*
 * Helpers for finding, adding and parenting scene objects, for building file paths and hashing
 * files, and for picking the 2D collider under the pointer. GetComponent by child name and
 * SetButtonEnable build on the depth-first FindGameObject and on AddComponent. MakeFullPathName
 * builds on MakePath.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public static class Util
{
	// Finds a descendant of root by name, depth first.
	public static GameObject FindGameObject(GameObject root, string name)
	{
		Transform t = root.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			GameObject child = t.GetChild(i).gameObject;
			if (child.name == name)
				return child;
			// The child's whole subtree is searched before its next sibling, so a match deep in
			// the first branch wins over a later direct child; root's own name is never checked.
			child = FindGameObject(child, name);
			if (child != null)
				return child;
		}
		return null;
	}

	public static T GetComponent<T>(GameObject go) where T : Component
	{
		return go.GetComponent<T>();
	}

	public static T GetComponent<T>(GameObject go, string childName) where T : Component
	{
		GameObject child = FindGameObject(go, childName);
		// Gives null when no descendant has that name.
		return child == null ? null : child.GetComponent<T>();
	}

	public static void SetButtonEnable(GameObject go, bool enable)
	{
		AddComponent<UIButton>(go).isEnabled = enable;
	}

	public static T AddComponent<T>(GameObject go) where T : Component
	{
		// An existing component is reused, so repeated calls never stack duplicates.
		T c = go.GetComponent<T>();
		if (c == null)
			c = go.AddComponent<T>();
		return c;
	}

	public static void AttachTo(GameObject parent, GameObject child)
	{
		child.transform.SetParent(parent.transform, false);
	}

	public static string GetHash(FileStream stream)
	{
		if (stream == null)
			return string.Empty;
		using (MD5 md5 = MD5.Create())
			return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
	}

	public static string GetPlatformName()
	{
		return "Android";
	}

	public static string MakePath(params string[] parts)
	{
		return string.Join("/", parts);
	}

	public static void CreateDirectory(string path)
	{
		Directory.CreateDirectory(path);
	}

	public static string MakeFullPathName(string dir, string name, string ext)
	{
		string path = MakePath(dir, name);
		// For example, ("a", "b", "txt") gives "a/b.txt", while a null or empty ext gives "a/b".
		return string.IsNullOrEmpty(ext) ? path : path + "." + ext;
	}

	public static string RemovePath(string full, string prefix)
	{
		// The prefix is stripped only when it leads, e.g. ("root/x.txt", "root/") gives "x.txt";
		// otherwise full comes back unchanged.
		return full.StartsWith(prefix) ? full.Substring(prefix.Length) : full;
	}

	// The object under the screen point tapped, on the layers of layerMask.
	public static GameObject GetPicking(int layerMask)
	{
		// Needs a camera tagged MainCamera; Camera.main is null without one and this line would
		// throw.
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit2D hit = Physics2D.GetRayIntersection(ray, float.MaxValue, layerMask);
		// Only the first 2D collider along the ray counts; a miss gives null.
		return hit.collider == null ? null : hit.collider.gameObject;
	}

	public static GameObject GetPickingFromAll(int layerMask)
	{
		return GetPicking(layerMask);
	}
}
