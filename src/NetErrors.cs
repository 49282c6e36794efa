/*
 * Maps a server result code to a text key and an optional callback; a code that is not in the
 * table gives null.
 */
using System;
using System.Collections.Generic;

// result codes other than 1 (success) that the servers answer with
public static class NetErrors
{
	public const int notLoggedIn = 2;
	public const int badRequest = 3;

	public class MsgInfo
	{
		public string textKey;
		public Action callback;
	}

	/// <summary>
	/// Not-logged-in sends the player back to the first scene; bad request carries only a text key
	/// and no callback.
	/// </summary>
	static readonly Dictionary<int, MsgInfo> table = new Dictionary<int, MsgInfo>
	{
		{ notLoggedIn, new MsgInfo { textKey = "T_ERROR_NOT_LOGGED_IN", callback = () => SyriRelSingleton<SceneManager>.Instance.GoToFirstScene() } },
		{ badRequest, new MsgInfo { textKey = "T_ERROR_BAD_REQUEST" } },
	};

	public static MsgInfo GetErrorMsgInfo(int result)
	{
		MsgInfo info;
		table.TryGetValue(result, out info);
		return info;
	}
}
