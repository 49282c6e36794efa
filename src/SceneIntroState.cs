/// <summary>
/// The intro scene's single state, naming its Intro_ state methods.
/// </summary>
public enum SceneIntroState
{
	Intro,
}
