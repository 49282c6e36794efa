public static class Defines
{
	// the server stand-in (stubs/GameServer) on this machine; tests set these to their own port
	public static string host = "localhost";
	public static int port = 7770;
	public static string cdn = "http://localhost:7770/patch";
	public static string configPath = "http://localhost:7770/config.json";
	public static string marketUrl = "market://details?id=com.example.game";

	public const int layerMonopoly = 8;
	public const int layerGround = 9;
	public const int layerBound = 10;
	public const int layerTouchCollider = 11;

	public static readonly byte[] cipherKey = { 0x04, 0x8B, 0xFB, 0x04, 0x19, 0x1B, 0xC3, 0xA8, 0xDB, 0xB9, 0x02, 0x11, 0xAD, 0x7A, 0x4F, 0x16 };
	public static readonly byte[] cipherIV = { 0x8E, 0x67, 0x1F, 0x4F, 0x56, 0x43, 0xB0, 0x13, 0x79, 0xA6, 0xBE, 0xF2, 0x8E, 0x75, 0xBB, 0xE5 };

	// positions go over the wire as ints in hundredths
	public const float toIntForPacket = 100f;
	public const float toFloatFromPacket = 0.01f;
}
