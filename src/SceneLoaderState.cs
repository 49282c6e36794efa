/// <summary>
/// Loader scene states, from Patch to Loading; they name the state methods.
/// </summary>
public enum SceneLoaderState
{
	Patch,
	CreateAccount,
	Login,
	Loading,
}
