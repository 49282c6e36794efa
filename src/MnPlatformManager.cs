// Google and Facebook sign-in are not rebuilt: signing in gives an id made on this device.
public class MnPlatformManager : SyriRelSingleton<MnPlatformManager>
{
	public string userId { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		DontDestroy();
	}

	public string Login(LoginType type)
	{
		userId = type.ToString().ToLower() + "-" + System.Environment.UserName;
		return userId;
	}

	public void Reset()
	{
		userId = null;
	}
}
