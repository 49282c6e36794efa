/*
 * Shows the preset UI while entering the Preset state; the state's enter and update handlers do
 * nothing further.
 */
using UnityEngine;
using System.Collections;

public class ScenePreset : SceneBase
{
	public	ScenePreset() {}

	void Awake()
	{
	}
	
	void Start()
	{
		StartCoroutine(ResetMemory());
		
		currentState = ScenePresetState.Preset;
		TSingleton<UIManager>.Instance.preset.Show();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	private IEnumerator Preset_Enter()
	{
		yield break;
	}
	
	private void Preset_Update()
	{
	}
}
