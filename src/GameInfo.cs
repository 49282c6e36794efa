public static class GameInfo
{
	public static AccountInfo account = new AccountInfo();
	public static BattleInfo battleInfo = new BattleInfo();
	public static BattleResultInfo battleResultInfo = new BattleResultInfo();
	public static ServerInfo server = new ServerInfo();
	public static GameNoticeInfo gameNoticeInfo;
	public static bool isNotFirstLogin;
	public static bool topUIEffect;

	public static void Reset()
	{
		account = new AccountInfo();
		battleInfo = new BattleInfo();
		battleResultInfo = new BattleResultInfo();
		server = new ServerInfo();
		gameNoticeInfo = null;
		topUIEffect = false;
	}

	// battleResultInfo stays: the lobby reads it after the battle scene is gone.
	public static void ClearBattleInfos()
	{
		battleInfo = new BattleInfo();
	}

	// the player plays the first character of its first deck
	public static PawnInfo CreatePlayerPawnInfo()
	{
		return new PawnInfo { pawnType = PawnType.User, charIndex = account.deckInv.decks[0][0] };
	}
}
