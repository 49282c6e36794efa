public enum ScenePresetState
{
	Preset,
}
