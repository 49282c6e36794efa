/*
 * Indexes the patched files under a local folder and loads assets by folder and name through
 * Resources, preferring the indexed path. Initialize resets everything and walks the folder one
 * file per frame, updating progress and finishing its operation. LoadRscAsync starts a load whose
 * operation is filled and whose callback runs when Resources finishes. A reset counter taken when
 * a load starts lets a later Reset discard that load's result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Storage : SyriRelSingleton<Storage>
{
	public float progress;
	public bool isDone;

	// "<folder>/<name>" -> the patched file in localPath, without its extension
	Dictionary<string, string> files = new Dictionary<string, string>();
	/// <summary>
	/// Bumped by every Reset; a load compares it with the value it read at its start.
	/// </summary>
	int resets;

	/// <summary>
	/// A yieldable handle: a coroutine that yields it waits until isDone is set.
	/// </summary>
	public class AssetOperation : IEnumerator
	{
		public object customData;
		public UnityEngine.Object asset;
		public bool isDone;

		public T GetAsset<T>() where T : UnityEngine.Object
		{
			return asset as T;
		}

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return isDone == false;
		}

		public void Reset()
		{
		}
	}

	protected override void Awake()
	{
		base.Awake();
		DontDestroy();
	}

	public void Reset(bool all)
	{
		// loads still pending are dropped; all: also the index
		resets++;
		if (all == false)
			return;
		StopAllCoroutines();
		files.Clear();
		progress = 0f;
		isDone = false;
	}

	public AssetOperation Initialize(string localPath, string variant)
	{
		AssetOperation operation = new AssetOperation();
		Reset(true);
		StartCoroutine(IndexFiles(localPath, operation));
		return operation;
	}

	IEnumerator IndexFiles(string localPath, AssetOperation operation)
	{
		// A missing folder indexes nothing and finishes in the same frame.
		string[] found = Directory.Exists(localPath) ? Directory.GetFiles(localPath, "*", SearchOption.AllDirectories) : new string[0];
		for (int i = 0; i < found.Length; i++)
		{
			// For local/Sound/a.ogg under the folder local, the key is Sound/a and the value is
			// local/Sound/a; backslashes become slashes so that keys match folder/name.
			string key = Path.ChangeExtension(Path.GetRelativePath(localPath, found[i]), null).Replace('\\', '/');
			files[key] = Path.ChangeExtension(found[i], null);
			// Four files give progress 0.25, 0.5, 0.75 and 1, one step per frame.
			progress = (float)(i + 1) / found.Length;
			yield return null;
		}
		progress = 1f;
		isDone = operation.isDone = true;
	}

	public void LoadRscAsync(string folder, string name, Action<AssetOperation> onLoaded, object customData)
	{
		AssetOperation operation = new AssetOperation();
		operation.customData = customData;
		StartCoroutine(Load(folder + "/" + name, operation, onLoaded));
	}

	IEnumerator Load(string key, AssetOperation operation, Action<AssetOperation> onLoaded)
	{
		int reset = resets;
		string file;
		// a patched file takes precedence over the one shipped in Resources
		ResourceRequest request = Resources.LoadAsync(files.TryGetValue(key, out file) ? file : key);
		yield return request;
		if (reset != resets)
			yield break;
		operation.asset = request.asset;
		operation.isDone = true;
		// onLoaded is invoked without a null check, so callers must pass one.
		onLoaded(operation);
	}
}
