/// <summary>
/// Battle scene states; SceneBase runs the methods named after them, e.g. Wait_Dead_Enter.
/// </summary>
public enum SceneGameState
{
	Scene_Load,
	Resources_Load,
	Wait_Alive,
	Wait_Dead,
	Play,
}
