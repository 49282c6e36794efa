public enum SceneIntroState
{
	Intro,
}
