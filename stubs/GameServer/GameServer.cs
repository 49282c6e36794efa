// Stands in for the game's servers: the web server that holds the config and the patch files, and the front, lobby and
// battle web-socket servers. One HttpListener on localhost: a GET is served from the root folder; a web socket (any path)
// is one session that answers every protocol, so the front names this same address as the lobby's. Accounts live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AsyncNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class GameServer
{
	public class Session
	{
		public WebSocket ws;
		public string host;
		public int port;
		public JObject account;
		readonly SemaphoreSlim sending = new SemaphoreSlim(1);

		public async Task Send(NetProtocol protocol, params object[] body)
		{
			byte[] data = Encode(protocol, JsonConvert.SerializeObject(body));
			await sending.WaitAsync();
			try { await ws.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None); }
			catch (Exception) { }
			finally { sending.Release(); }
		}
	}

	HttpListener listener;
	string root;
	readonly List<Session> sessions = new List<Session>();
	readonly Dictionary<string, JObject> accounts = new Dictionary<string, JObject>();
	readonly Dictionary<string, string> platformAccounts = new Dictionary<string, string>();
	static readonly string tables = Path.Combine(AppContext.BaseDirectory, "Resources", "Table");
	readonly List<TblChar> chars = JsonConvert.DeserializeObject<List<TblChar>>(File.ReadAllText(Path.Combine(tables, "Char.json")));
	readonly TblReaderTier tiers = new TblReaderTier(JsonConvert.DeserializeObject<List<TblTier>>(File.ReadAllText(Path.Combine(tables, "Tier.json"))));
	readonly TblReaderBattleScore scores = new TblReaderBattleScore(JsonConvert.DeserializeObject<List<TblBattleScore>>(File.ReadAllText(Path.Combine(tables, "BattleScore.json"))));

	// Test hook: while set, packets are read but not answered (the client's ping runs out).
	public bool deaf;

	public void Start(int port, string root)
	{
		this.root = root;
		listener = new HttpListener();
		listener.Prefixes.Add("http://localhost:" + port + "/");
		listener.Start();
		Task.Run(Accept);
	}

	// Drops the open sessions too, as a server going down does.
	public void Stop()
	{
		listener.Close();
		lock (sessions)
			foreach (Session s in sessions)
				s.ws.Abort();
	}

	async Task Accept()
	{
		while (true)
		{
			HttpListenerContext ctx;
			try { ctx = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			_ = Task.Run(() => Serve(ctx));
		}
	}

	async Task Serve(HttpListenerContext ctx)
	{
		if (!ctx.Request.IsWebSocketRequest)
		{
			string path = Path.Combine(root, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/'));
			if (ServePatchList(ctx, path))
				return;
			ctx.Response.StatusCode = File.Exists(path) ? 200 : 404;
			if (File.Exists(path))
				ctx.Response.OutputStream.Write(File.ReadAllBytes(path));
			ctx.Response.Close();
			return;
		}
		Session s = new Session { host = ctx.Request.Url.Host, port = ctx.Request.Url.Port };
		s.ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
		lock (sessions)
			sessions.Add(s);
		byte[] buf = new byte[8192];
		MemoryStream ms = new MemoryStream();
		try
		{
			while (true)
			{
				WebSocketReceiveResult r = await s.ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
				if (r.MessageType == WebSocketMessageType.Close)
				{
					await s.ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
					break;
				}
				ms.Write(buf, 0, r.Count);
				if (!r.EndOfMessage)
					continue;
				Packet packet = new Packet(ms.ToArray());
				ms.SetLength(0);
				if (!deaf)
					await Dispatch(s, (NetProtocol)packet.protocol, Decode(packet));
			}
		}
		catch (Exception e)
		{
			if (!(e is WebSocketException))
				Console.WriteLine("server stand-in: " + e);
		}
		lock (sessions)
			sessions.Remove(s);
		Closed(s);
		ctx.Response.Abort();
	}

	Task Dispatch(Session s, NetProtocol protocol, List<object> body)
	{
		switch (protocol)
		{
			case NetProtocol.PingClient:
				return s.Send(protocol);
			case NetProtocol.LobbyAddress:
				return s.Send(protocol, 1, s.host, s.port);
			case NetProtocol.Login:
			case NetProtocol.ScoreReward:
				object[] answer;
				lock (accounts)
					answer = protocol == NetProtocol.Login ? Login(s, body) : ScoreReward(s, body);
				return s.Send(protocol, answer);
			default:
				OnBattle(s, protocol, body);
				return Task.CompletedTask;
		}
	}

	// The battle side (join, enter, ready, move, exit, result): GameServerBattle.cs.
	partial void OnBattle(Session s, NetProtocol protocol, List<object> body);

	// [stored account id or "", login type, platform id or ""] -> [result, account, server time (ms), created, notice or null]
	object[] Login(Session s, List<object> body)
	{
		string id = (string)body[0], platform = (string)body[2];
		LoginType type = (LoginType)Convert.ToInt32(body[1]);
		if (!(type == LoginType.Guest || (type == LoginType.Google || type == LoginType.Facebook) && platform != ""))
			return new object[] { NetErrors.badRequest };
		if (id == "" && platform != "")
			platformAccounts.TryGetValue(platform, out id);
		if (string.IsNullOrEmpty(id))
			id = Guid.NewGuid().ToString("N");
		bool created = !accounts.TryGetValue(id, out s.account);
		if (created)
			accounts[id] = s.account = NewAccount(id);
		if (platform != "")
			platformAccounts[platform] = id;
		string notice = Path.Combine(root, "notice.json");
		return new object[] { 1, s.account.DeepClone(), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), created,
			File.Exists(notice) ? JObject.Parse(File.ReadAllText(notice)) : null };
	}

	// A new account owns the first tier's player characters, all in its one deck.
	JObject NewAccount(string id)
	{
		List<TblChar> first = chars.FindAll(c => !c.Npc && c.OpenIsland == 0 && c.Tier == 1);
		JObject slots = new JObject();
		foreach (TblChar c in first)
			slots[c.Index.ToString()] = JObject.FromObject(new { index = c.Index, level = 1, count = 1 });
		return JObject.FromObject(new
		{
			_id = id, nick = "Player" + (accounts.Count + 1), gold = 1000, tp = 0, tpMax = 0, tier = 1, tierMax = 1, level = 1,
			charInv = new { slots = slots }, deckInv = new { decks = new[] { first.ConvertAll(c => c.Index) } }
		});
	}

	// [score index, bonus gold, reward characters] -> [result, gold, the reward characters' slots]
	object[] ScoreReward(Session s, List<object> body)
	{
		if (s.account == null)
			return new object[] { NetErrors.notLoggedIn };
		int scoreIndex = Convert.ToInt32(body[0]), gold = Convert.ToInt32(body[1]);
		List<int> rewards = ((JArray)body[2]).ToObject<List<int>>();
		if (!scores.rows.Exists(r => r.ScoreIndex == scoreIndex && r.Gold == gold) || !rewards.TrueForAll(i => chars.Exists(c => c.Index == i && !c.Npc)))
			return new object[] { NetErrors.badRequest };
		JArray changed = Credit(s.account, gold, rewards);
		return new object[] { 1, s.account["gold"], changed };
	}

	// The gold and a count of each reward character (a new slot for one the account lacks); the changed slots.
	static JArray Credit(JObject account, int gold, List<int> rewards)
	{
		account["gold"] = (int)account["gold"] + gold;
		JObject slots = (JObject)account["charInv"]["slots"];
		JArray changed = new JArray();
		foreach (int i in rewards)
		{
			if (slots[i.ToString()] == null)
				slots[i.ToString()] = JObject.FromObject(new { index = i, level = 1, count = 0 });
			slots[i.ToString()]["count"] = (int)slots[i.ToString()]["count"] + 1;
			changed.Add(slots[i.ToString()].DeepClone());
		}
		return changed;
	}

	// Bodies are JSON arrays, gzipped and encrypted as ProtocolInfo says for the protocol (the client's rule).
	static ProtocolInfo Info(NetProtocol protocol)
	{
		ProtocolInfo info = new ProtocolInfo();
		info.Set(protocol, null, false, true);
		return info;
	}

	public static byte[] Encode(NetProtocol protocol, string json)
	{
		ProtocolInfo info = Info(protocol);
		byte[] data = Encoding.UTF8.GetBytes(json);
		if (info.compress)
		{
			MemoryStream ms = new MemoryStream();
			using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
				gz.Write(data);
			data = ms.ToArray();
		}
		if (info.encrypt)
			data = CryptoNet.encrypt(data, Defines.cipherKey, Defines.cipherIV);
		Packet packet = new Packet(data.Length + Packet.headerSize);
		packet.SetProtocol((short)protocol);
		packet.Push(data);
		packet.RewriteHeader();
		return packet.buffer;
	}

	public static List<object> Decode(Packet packet)
	{
		ProtocolInfo info = Info((NetProtocol)packet.protocol);
		byte[] data = packet.GetBodyBytes();
		if (data.Length == 0)
			return new List<object>();
		if (info.encrypt)
			data = CryptoNet.decrypt(data, Defines.cipherKey, Defines.cipherIV);
		if (info.compress)
		{
			MemoryStream ms = new MemoryStream();
			using (GZipStream gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
				gz.CopyTo(ms);
			data = ms.ToArray();
		}
		return JsonConvert.DeserializeObject<List<object>>(Encoding.UTF8.GetString(data));
	}
}
