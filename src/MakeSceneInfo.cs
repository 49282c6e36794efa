/*
 * Holds one pending scene request. Either overload stores the type together with a level name or a
 * battle mode, sets the other one to null or 0, and marks the request active until Reset clears
 * it.
 */
using System;

/// <summary>
/// The scene to make on the next SceneManager update.
/// </summary>
public class MakeSceneInfo
{
	public Type type { get; protected set; }
	public string levelName { get; protected set; }
	public int battleMode { get; protected set; }
	public bool active { get; protected set; }

	public void Set(Type t, string levelName)
	{
		Set(t, levelName, 0);
	}

	public void Set(Type t, int battleMode)
	{
		Set(t, null, battleMode);
	}

	void Set(Type t, string levelName, int battleMode)
	{
		type = t;
		this.levelName = levelName;
		this.battleMode = battleMode;
		active = true;
	}

	public void Reset()
	{
		active = false;
	}
}
