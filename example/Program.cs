// The host's part, as the Unity player does it: sets up the stand-in engine, adds the start (MainFrame) and runs frames.
// It prints the screen when it changes and takes typed commands:
//   tap X Y                      a tap at a screen point (add "ui" for a tap over the UI)
//   press Component Method [Arg] a button press on a visible screen (Arg: an enum value, or the name of a child object)
//   wait S                       let S seconds pass before the next command
//   quit
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
	public static void Boot(string dataPath)
	{
		Engine.Clear();
		Application.persistentDataPath = dataPath;
		Application.temporaryCachePath = System.IO.Path.Combine(dataPath, "cache");
		System.IO.Directory.CreateDirectory(Application.temporaryCachePath);
		MakeCamera(default(Scene), LoadSceneMode.Single);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= MakeCamera;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += MakeCamera;
		new GameObject("MainFrame").AddComponent<MainFrame>();
	}

	// Every scene, a map scene too, has its main camera.
	static void MakeCamera(Scene scene, LoadSceneMode mode)
	{
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.transform.position = new Vector3(0, 0, -10);
	}

	public static string Screen()
	{
		var lines = new List<string>();
		SceneBase scene = SceneManager.Instance.current;
		lines.Add("scene: " + (scene == null ? "-" : scene.GetType().Name + " / " + scene.currentState));
		foreach (UIBase ui in UnityEngine.Object.FindObjectsOfType<UIBase>())
		{
			var labels = ui.GetComponentsInChildren<UILabel>().Select(l => l.text).Where(t => !string.IsNullOrEmpty(t));
			lines.Add("  [" + ui.GetType().Name + " " + ui.name + "] " + string.Join(" | ", labels));
		}
		return string.Join("\n", lines);
	}

	public static bool Press(string component, string method, string arg)
	{
		foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			if (b.GetType().Name != component)
				continue;
			var m = Engine.Find(b.GetType(), method);
			if (m == null)
				return false;
			object[] args = m.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray();
			Type type = args.Length > 0 ? m.GetParameters()[0].ParameterType : null;
			if (arg != null && type != null)
				args[0] = type.IsEnum ? Enum.Parse(type, arg) : b.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == arg);
			m.Invoke(b, args);
			return true;
		}
		return false;
	}

	public static void Main(string[] args)
	{
		Boot(args.Length > 0 ? args[0] : System.IO.Path.Combine(Environment.CurrentDirectory, "save"));
		var input = new BlockingCollection<string>();
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) input.Add(l); input.CompleteAdding(); }) { IsBackground = true }.Start();
		string shown = null;
		float resumeAt = 0;
		while (!Application.isQuitting)
		{
			Engine.Step(1f / 30f);
			Thread.Sleep(10);
			string now = Screen();
			if (now != shown)
				Console.WriteLine("---- t=" + Time.time.ToString("F1") + "\n" + (shown = now));
			string cmd;
			if (Time.time < resumeAt || !input.TryTake(out cmd))
			{
				if (input.IsCompleted && Time.time >= resumeAt)
					break;
				continue;
			}
			string[] w = cmd.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0)
				continue;
			if (w[0] == "quit")
				break;
			if (w[0] == "wait")
				resumeAt = Time.time + float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture);
			else if (w[0] == "tap")
				Engine.Tap(new Vector3(float.Parse(w[1]), float.Parse(w[2])), w.Length > 3 && w[3] == "ui");
			else if (w[0] == "press")
				Console.WriteLine(Press(w[1], w[2], w.Length > 3 ? w[3] : null) ? "pressed " + w[2] : "no visible " + w[1] + "." + w[2]);
			else
				Console.WriteLine("commands: tap X Y [ui] | press Component Method [Obj] | wait S | quit");
		}
	}
}
