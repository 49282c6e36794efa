/// <summary>
/// Plain singleton made on first use, for managers that are not MonoBehaviours.
/// </summary>
public class TSingleton<T> where T : class, new()
{
	private static T _instance = null;

	public static T Instance
	{
		get
		{
			if (_instance == null)
				_instance = new T();
			return _instance;
		}
	}
}
