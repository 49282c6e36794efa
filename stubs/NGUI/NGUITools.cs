// Stand-in for NGUI (not available here): UI input state and UI sound.
using UnityEngine;

public static class UICamera
{
	public static bool isOverUI { get { return Input.tapOverUI; } }

	public static int CountInputSources()
	{
		return Input.touchCount;
	}
}

public static class NGUITools
{
	static AudioSource source;

	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		if (source == null)
		{
			GameObject go = new GameObject("NGUITools");
			Object.DontDestroyOnLoad(go);
			source = go.AddComponent<AudioSource>();
		}
		source.PlayOneShot(clip, volume);
		return source;
	}
}
