using UnityEngine;

/// <summary>
/// The start, placed in the first scene: makes the kept managers and opens the intro scene.
/// </summary>
public class MainFrame : SyriRelSingleton<MainFrame>
{
	protected override void Awake()
	{
		base.Awake();
		DontDestroy();
	}

	void Start()
	{
		SyriRelSingleton<SoundManager>.CreateInstance();
		SyriRelSingleton<SceneManager>.Instance.Initialize(typeof(SceneIntro), "intro");
	}

	public void OnExit()
	{
		Application.Quit();
	}
}
