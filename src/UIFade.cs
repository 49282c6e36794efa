/*
 * Lerps the panel's alpha to a target over a given time, replacing any fade in progress, and hides
 * the fade screen once it has faded clear. A zero time skips the loop and sets the final alpha at
 * once.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIFade : UIBase
{
	public UIPanel uiPanel;

	public void Play(float to, float time, Action onDone)
	{
		// Stopping first keeps two fades from writing the alpha in the same frame.
		StopAllCoroutines();
		StartCoroutine(Run(to, time, onDone));
	}

	IEnumerator Run(float to, float time, Action onDone)
	{
		float from = uiPanel.alpha;
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			uiPanel.alpha = Mathf.Lerp(from, to, t / time);
			yield return null;
		}
		uiPanel.alpha = to;
		if (to <= 0f)
			TSingleton<UIManager>.Instance.fade.Hide();
		if (onDone != null)
			onDone();
	}
}
