/*
 * Shared boot and server helpers for the other test classes, plus two core checks: a scene switch
 * that runs the new scene's state methods in order, and the console log format. Parallel test runs
 * are turned off for the assembly because the tests share static state, such as the singletons and
 * the Defines fields that StartServer rewrites.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public enum CoreTestState { First, Second }

/// <summary>
/// Minimal scene whose state methods append to log, so the test can read the order in which the
/// scene manager called them.
/// </summary>
public class CoreTestScene : SceneBase
{
	public static string log = "";
	void Start() { currentState = CoreTestState.First; }
	IEnumerator First_Enter() { log += "enter1 "; yield break; }
	IEnumerator First_Exit() { log += "exit1 "; yield break; }
	void First_Update() { currentState = CoreTestState.Second; }
	IEnumerator Second_Enter() { log += "enter2 "; yield break; }
}

public class CoreTests
{
	public static void Boot()
	{
		// A new GUID folder on each call gives every boot an unused data directory.
		Host.Boot(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
	}

	public static int FreePort()
	{
		// Port 0 lets the OS pick a free port; the listener is stopped at once so the server can
		// bind that port.
		System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		l.Start();
		int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	// The server stand-in on a free port, with Defines pointing at it.
	public static int StartServer(GameServer server, string root)
	{
		int port = FreePort();
		server.Start(port, root);
		Defines.port = port;
		Defines.configPath = "http://localhost:" + port + "/config.json";
		Defines.cdn = "http://localhost:" + port + "/patch";
		return port;
	}

	[Fact]
	public void SceneManagerSwitchesScenesAndRunsStates()
	{
		Boot();
		SceneManager sm = SceneManager.Instance;
		Engine.Step();
		SceneBase intro = sm.current;
		Assert.IsType<SceneIntro>(intro);

		CoreTestScene.log = "";
		// The switch is deferred: current stays the intro until the next Engine.Step, when the new
		// scene is made and the old one destroyed, so the old reference compares equal to null.
		sm.SetNextScene(typeof(CoreTestScene), 7);
		Assert.Same(intro, sm.current);
		Engine.Step();
		Assert.IsType<CoreTestScene>(sm.current);
		Assert.Equal(7, sm.GetBattleMode());
		Assert.True(intro == null);
		Engine.Step();
		Engine.Step();
		Assert.Equal("enter1 exit1 enter2 ", CoreTestScene.log);
		Assert.Equal(CoreTestState.Second, sm.current.currentState);
	}

	[Fact]
	public void DebugLogWritesATimestampedLine()
	{
		var old = Console.Out;
		var sw = new StringWriter();
		Console.SetOut(sw);
		try
		{
			global::Debug.Log("hello");
		}
		finally
		{
			Console.SetOut(old);
		}
		Assert.Matches(@"^\d\d:\d\d:\d\d hello", sw.ToString());
	}
}
