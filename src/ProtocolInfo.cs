using System;

public class ProtocolInfo
{
	// Both ends take a body's form from these lists (the client and the server stand-in): gzipped, and sent unencrypted.
	public static readonly NetProtocol[] gzipped = { NetProtocol.Login, NetProtocol.BattleEnter, NetProtocol.BattleResult };
	public static readonly NetProtocol[] plain = { NetProtocol.LobbyAddress };

	public int protocol;
	public Action<string> fn;
	public bool compress;
	public bool encrypt;

	public void Set(NetProtocol protocol, Action<string> fn, bool compress, bool encrypt)
	{
		this.protocol = (int)protocol;
		this.fn = fn;
		this.compress = compress || Array.IndexOf(gzipped, protocol) >= 0;
		this.encrypt = encrypt && Array.IndexOf(plain, protocol) < 0;
	}
}
