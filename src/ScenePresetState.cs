/// <summary>
/// The preset scene's single state, naming its Preset_ state methods.
/// </summary>
public enum ScenePresetState
{
	Preset,
}
