/*
 * Finds or creates the single component of type T: Instance creates it on first use, and Awake
 * registers it so that later lookups reuse it.
 */
using UnityEngine;

/// <summary>
/// MonoBehaviour singleton: the instance in the scene, or a new object holding it.
/// </summary>
public abstract class SyriRelSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T _instance = null;

	public static GameObject root
	{
		get { return Instance.gameObject; }
	}

	public static T Instance
	{
		get
		{
			if (_instance == null)
				CreateInstance();
			return _instance;
		}
	}

	public static T CreateInstance()
	{
		// Unity's null check also treats a destroyed instance as missing, so a new one is then
		// found or made.
		if (_instance != null) return _instance;

		// An object already in the scene wins over making a new one.
		T inst = (T)FindObjectOfType(typeof(T));
		if (inst != null)
		{
			_instance = inst;
			return _instance;
		}

		GameObject obj = new GameObject();
		obj.name = typeof(T).ToString();
		_instance = obj.AddComponent<T>();
		return _instance;
	}

	protected virtual void Awake()
	{
		CreateInstance();
	}

	public void DontDestroy()
	{
		DontDestroyOnLoad(gameObject);
	}
}
