/// <summary>
/// Message ids grouped by hundreds: 1 and 2 for ping, the 100s for front, the 200s for lobby and
/// the 300s for battle.
/// </summary>
public enum NetProtocol
{
	PingClient = 1,
	PingServer = 2,

	// front
	LobbyAddress = 100,

	// lobby
	Login = 200,
	ScoreReward = 201,
	BattleJoin = 202,

	// battle
	BattleEnter = 300,
	BattleReady = 301,
	BattleStart = 302,
	Move = 303,
	BattleExit = 304,
	BattleResult = 305,
	BattleUserEnter = 306,
	BattleUserExit = 307,
}
