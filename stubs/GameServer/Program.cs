// Stand-in for the game's servers: the program that starts them (GameServer.cs).
using System;
using System.IO;
using System.Threading;

// Starts the server stand-in: GameServer [port] [folder]; the defaults match Defines.
public static class Program
{
	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : Defines.port;
		string root = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "www");
		new GameServer().Start(port, root);
		Console.WriteLine("server stand-in on http://localhost:" + port + "/ serving " + root);
		Thread.Sleep(Timeout.Infinite);
	}
}
