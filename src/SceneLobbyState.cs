/// <summary>
/// Lobby scene states; SceneBase looks up Scene_Load_Update, Play_Update and so on.
/// </summary>
public enum SceneLobbyState
{
	Scene_Load,
	Play,
}
