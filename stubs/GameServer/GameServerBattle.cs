// The battle side of the server stand-in. The lobby's join names this same address as the battle server; a battle per
// mode gathers whoever enters while it waits, starts after waitSeconds (BattleStart) and ends playSeconds later with a
// result per user: the score is the distance its moves covered (hundredths), the reward the battle score table's row
// (and for Survival its score reward too). Who enters while it runs joins it dead; the living see each other enter, leave
// while it waits, and move. A battle that all left before its start is dropped; each tutorial entry gets a battle of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class GameServer
{
	class Battle
	{
		public int mode;
		public DateTime begin;
		public bool running;
		public int entries;
		public Dictionary<Session, UserInfoRecord> users = new Dictionary<Session, UserInfoRecord>();
		public HashSet<Session> dead = new HashSet<Session>();
	}

	public double waitSeconds = 3, playSeconds = 5;
	readonly Dictionary<Session, Battle> battleOf = new Dictionary<Session, Battle>();
	readonly Dictionary<int, Battle> battles = new Dictionary<int, Battle>();
	readonly List<TblBattleMode> modes = JsonConvert.DeserializeObject<List<TblBattleMode>>(File.ReadAllText(Path.Combine(tables, "BattleMode.json")));

	partial void OnBattle(Session s, NetProtocol protocol, List<object> body)
	{
		Battle b;
		lock (battleOf)
		{
			battleOf.TryGetValue(s, out b);
			switch (protocol)
			{
				case NetProtocol.BattleJoin: // [mode] -> [result, host, port]
					_ = s.Send(protocol, s.account == null ? NetErrors.notLoggedIn : 1, s.host, s.port);
					break;
				case NetProtocol.BattleEnter: // [account id, nick, mode] -> [result, mode, state, begin, sid, pos, angle, buffs, team, users, dead]
					object[] answer = Enter(s, (string)body[0], (string)body[1], Convert.ToInt32(body[2]));
					_ = s.Send(protocol, answer);
					if (answer.Length > 10 && (bool)answer[10])
						_ = s.Send(NetProtocol.BattleStart, 1);
					break;
				case NetProtocol.BattleReady:
					_ = s.Send(protocol, b == null ? NetErrors.badRequest : 1);
					break;
				case NetProtocol.Move: // [sid, pos, target]
					if (b == null || DateTime.UtcNow < b.begin)
						return;
					JArray p = (JArray)body[1], t = (JArray)body[2];
					b.users[s].score += (int)Math.Sqrt(Math.Pow((int)t[0] - (int)p[0], 2) + Math.Pow((int)t[1] - (int)p[1], 2));
					b.users[s].weight++;
					foreach (Session u in b.users.Keys)
						if (u != s)
							_ = u.Send(protocol, body.ToArray());
					break;
				case NetProtocol.BattleExit:
					Leave(s, b);
					_ = s.Send(protocol, b == null ? NetErrors.badRequest : 1);
					break;
			}
		}
	}

	object[] Enter(Session s, string id, string nick, int mode)
	{
		lock (accounts)
			if (!accounts.TryGetValue(id, out s.account))
				return new object[] { NetErrors.notLoggedIn };
		if (mode == 100 || !modes.Exists(m => m.Index == mode))
			return new object[] { NetErrors.badRequest };
		Battle b;
		if (modes.Find(m => m.Index == mode).BattleResultType == BattleResultType.Tutorial || !battles.TryGetValue(mode, out b))
		{
			battles[mode] = b = new Battle { mode = mode, begin = DateTime.UtcNow.AddSeconds(waitSeconds) };
			_ = Run(b);
		}
		int n = b.entries++;
		UserInfoRecord r = new UserInfoRecord { _id = id, pawnType = PawnType.User, team = n % 2 + 1, sid = "u" + n, nick = nick,
			charIndex = (int)s.account["deckInv"]["decks"][0][0], pos = new List<object> { n * 200, 0 }, angle = n * 90 };
		List<UserInfoRecord> living = new List<UserInfoRecord>();
		foreach (KeyValuePair<Session, UserInfoRecord> u in b.users)
			if (!b.dead.Contains(u.Key))
			{
				living.Add(u.Value);
				if (!b.running)
					_ = u.Key.Send(NetProtocol.BattleUserEnter, r);
			}
		living.Add(r);
		if (b.running)
			b.dead.Add(s);
		b.users[s] = r;
		battleOf[s] = b;
		return new object[] { 1, mode, (int)(b.running ? BattleState.Running : BattleState.Waiting), new DateTimeOffset(b.begin).ToUnixTimeMilliseconds(),
			r.sid, r.pos, r.angle, new int[0], r.team, living, b.running };
	}

	async Task Run(Battle b)
	{
		await Task.Delay(TimeSpan.FromSeconds(waitSeconds));
		lock (battleOf)
			b.running = true;
		foreach (Session u in Users(b))
			await u.Send(NetProtocol.BattleStart, 1);
		await Task.Delay(TimeSpan.FromSeconds(playSeconds));
		List<UserInfoRecord> records;
		lock (battleOf)
		{
			records = new List<UserInfoRecord>(b.users.Values);
			foreach (Session u in b.users.Keys)
				battleOf.Remove(u);
			Drop(b);
		}
		bool survival = modes.Find(m => m.Index == b.mode).BattleResultType == BattleResultType.Survival;
		foreach (KeyValuePair<Session, UserInfoRecord> u in b.users)
		{
			int index = scores.GetIndex(b.mode, u.Value.score);
			int gold = scores.GetGold(b.mode, index), tp = index * 10;
			ScoreReward bonus = null;
			JArray slots = new JArray();
			lock (accounts)
			{
				u.Key.account["gold"] = (int)u.Key.account["gold"] + gold;
				u.Key.account["tp"] = (int)u.Key.account["tp"] + tp;
				u.Key.account["tier"] = tiers.GetTier((int)u.Key.account["tp"], true);
				if (survival && index > 0)
				{
					List<int> picks = new TblReaderChar(chars).GetGradeRandomCharIndex((int)u.Key.account["tier"], scores.GetTable(b.mode, index));
					bonus = new ScoreReward { gold = gold, chars = picks.ConvertAll(i => new CharReward { i = i }) };
					slots = Credit(u.Key.account, gold, picks);
				}
			}
			await u.Key.Send(NetProtocol.BattleResult, 1, records, new { gold, tp, kc = 0, sw = u.Value.score }, bonus, slots);
		}
	}

	// A user leaves its battle; while it waits the others hear of it, and it is dropped once all have left.
	void Leave(Session s, Battle b)
	{
		UserInfoRecord r;
		battleOf.Remove(s);
		if (b == null || !b.users.TryGetValue(s, out r))
			return;
		b.users.Remove(s);
		if (b.running)
			return;
		foreach (Session u in b.users.Keys)
			_ = u.Send(NetProtocol.BattleUserExit, r.sid);
		if (b.users.Count == 0)
			Drop(b);
	}

	// A user whose connection closes while its battle waits leaves it.
	void Closed(Session s)
	{
		Battle b;
		lock (battleOf)
			if (battleOf.TryGetValue(s, out b) && !b.running)
				Leave(s, b);
	}

	// The mode's battle is removed only if it is still this battle.
	void Drop(Battle b)
	{
		Battle now;
		if (battles.TryGetValue(b.mode, out now) && now == b)
			battles.Remove(b.mode);
	}

	List<Session> Users(Battle b)
	{
		lock (battleOf)
			return new List<Session>(b.users.Keys);
	}
}
