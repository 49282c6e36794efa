/*
 * Shows the intro UI, reloads local text, keeps the intro on screen for at least 1.5 seconds and
 * then requests the loader scene.
 */
using UnityEngine;
using System.Collections;

public class SceneIntro : SceneBase
{
	public	SceneIntro() {}

	void Awake()
	{
	}

	void Start()
	{
		StartCoroutine(ResetMemory());
		
		// regular 1
		currentState = SceneIntroState.Intro;
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	private IEnumerator Intro_Enter()
	{
		yield return TSingleton<UIManager>.Instance.intro.Show();
	
		float startTime = Time.time;
		
		TSingleton<Tm>.Instance.Reset();
		yield return null;
		
		Tm.LoadLocalText();
		while(Tm.completed == false)
			yield return null;
		
		// Pads the intro to 1.5 s from startTime. If text loading took 0.4 s, the coroutine waits
		// another 1.1 s; if loading took longer, it does not wait.
		float waitingTime = 1.5f - (Time.time - startTime);
		if (waitingTime > 0)
			yield return new WaitForSeconds(waitingTime);
		
		// first login after intro state go to loader scene 
		if (GameInfo.isNotFirstLogin == false)
		{
			// Only on a first login does the screen fade out before the scene change.
			UIManager.Fade(FadeType.Out, 1f);
			yield return new WaitForSeconds(1f);
		}

		SyriRelSingleton<SceneManager>.Instance.SetNextScene(typeof(SceneLoader), "loader");
	}
}
