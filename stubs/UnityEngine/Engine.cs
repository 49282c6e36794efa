// Stand-in for the Unity engine (not available here): the headless player loop that a host drives frame by frame, with 2D trigger messages where a Rigidbody2D takes part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static List<GameObject> all = new List<GameObject>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		static List<Action> posted = new List<Action>();
		static Dictionary<string, MethodInfo[]> methods = new Dictionary<string, MethodInfo[]>();
		static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
		static bool tapPending, tapOverUI;
		static Vector3 tapPos;
		internal static string pendingScene;
		internal static AsyncOperation pendingSceneOp;
		public static List<Exception> errors = new List<Exception>();

		internal static void Register(GameObject go) { all.Add(go); }
		internal static List<GameObject> Live() { return all.FindAll(g => !g.destroyed); }

		public static void Post(Action a) { lock (posted) posted.Add(a); }
		public static void Tap(Vector3 screenPos, bool overUI = false) { tapPending = true; tapPos = screenPos; tapOverUI = overUI; }

		public static void Step(float dt = 1f / 30f)
		{
			Time.deltaTime = dt;
			Time.t += dt;
			Time.frameCount++;
			if (tapPending)
			{
				tapPending = false;
				Input.mouseUp = true;
				Input.mousePosition = tapPos;
				Input.tapOverUI = tapOverUI;
			}
			Action[] acts;
			lock (posted) { acts = posted.ToArray(); posted.Clear(); }
			foreach (var a in acts) Guard(a);
			if (pendingScene != null) LoadScene();

			var behaviours = new List<MonoBehaviour>();
			foreach (var go in Live())
				if (go.activeInHierarchy)
					foreach (var c in go.components)
						if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			foreach (var b in behaviours)
				if (!b.started && Runs(b)) { b.started = true; Call(b, "Start", null, false); }
			Triggers();
			foreach (var b in behaviours)
				if (b.started && Runs(b)) Call(b, "Update", null, false);

			foreach (var c in coroutines.ToArray())
				if (!c.done && c.startFrame < Time.frameCount) c.Tick();
			coroutines.RemoveAll(c => c.done);

			var due = destroys.FindAll(d => d.Value <= Time.t + 1e-6);
			destroys.RemoveAll(d => d.Value <= Time.t + 1e-6);
			foreach (var d in due) DestroyNow(d.Key);
			all.RemoveAll(g => g.destroyed);
			Input.mouseUp = false;
			Input.tapOverUI = false;
		}

		// 2D physics' trigger messages, after Start as Unity's physics step: a trigger and a solid collider begin or stop
		// overlapping, where one of the two has a Rigidbody2D on its object or a parent (the pawns); still colliders never pair.
		static void Triggers()
		{
			var cs = new List<Collider2D>();
			foreach (var go in Live())
				if (go.activeInHierarchy) cs.AddRange(Array.FindAll(go.GetComponents<Collider2D>(), c => c.enabled));
			var now = new HashSet<(Collider2D, Collider2D)>();
			var body = cs.ConvertAll(Body);
			for (int i = 0; i < cs.Count; i++)
				for (int j = i + 1; j < cs.Count; j++)
					if (cs[i].isTrigger != cs[j].isTrigger && (body[i] || body[j]) && cs[i].Overlaps(cs[j])) now.Add((cs[i], cs[j]));
			var was = touching;
			touching = now;
			foreach (var p in now) if (!was.Contains(p)) Contact(p, "OnTriggerEnter2D");
			foreach (var p in was) if (!now.Contains(p)) Contact(p, "OnTriggerExit2D");
		}

		static bool Body(Collider2D c)
		{
			for (Transform t = c.transform; t != null; t = t.parent)
				if (t.gameObject.GetComponent<Rigidbody2D>() != null) return true;
			return false;
		}

		// Each side's behaviours hear of the other collider; an object destroyed or inactive hears nothing.
		static void Contact((Collider2D a, Collider2D b) p, string message)
		{
			if (p.a.go.activeInHierarchy && !p.a.go.destroyed) p.a.go.SendMessage(message, p.b);
			if (p.b.go.activeInHierarchy && !p.b.go.destroyed) p.b.go.SendMessage(message, p.a);
		}

		static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabled && b.awoken && b.go.activeInHierarchy; }

		// Steps frames until the condition holds or the simulated time runs out; a little real time passes per frame for the network.
		public static bool Run(Func<bool> until, float maxSeconds, float dt = 1f / 30f)
		{
			double end = Time.t + maxSeconds;
			while (!until() && Time.t < end)
			{
				Step(dt);
				System.Threading.Thread.Sleep(1);
			}
			return until();
		}

		public static void Clear()
		{
			foreach (var go in all.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			all.Clear();
			coroutines.Clear();
			destroys.Clear();
			touching.Clear();
			lock (posted) posted.Clear();
			errors.Clear();
			pendingScene = null;
			tapPending = false;
			Input.mouseUp = Input.tapOverUI = false;
			Time.t = 0;
			Time.frameCount = 0;
			Time.deltaTime = 0;
			PlayerPrefs.Reload();
			Resources.cache.Clear();
			Application.isQuitting = false;
			Application.lastOpenedURL = null;
		}

		static void LoadScene()
		{
			string name = pendingScene;
			AsyncOperation op = pendingSceneOp;
			pendingScene = null;
			foreach (var go in Live()) if (go.transform.parent == null && !go.keep) DestroyNow(go);
			SceneManagement.SceneManager.Loaded(name);
			op.isDone = true;
			op.progress = 1f;
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			destroys.Add(new KeyValuePair<Object, double>(obj, Time.t + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			var go = obj as GameObject;
			if (go == null)
			{
				var c = (Component)obj;
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				Kill(c);
				c.gameObject.components.Remove(c);
				return;
			}
			foreach (var ch in go.transform.children.ToArray()) DestroyNow(ch.gameObject);
			foreach (var c in go.components.ToArray()) Kill(c);
			go.destroyed = true;
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
		}

		static void Kill(Component c)
		{
			var b = c as Behaviour;
			if (b != null && b.awoken)
			{
				if (b.enabled && b.go.activeInHierarchy) Call(b, "OnDisable", null, false);
				Call(b, "OnDestroy", null, false);
			}
			foreach (var r in coroutines) if (r.owner == c) r.done = true;
			c.destroyed = true;
		}

		internal static void Awaken(Component c)
		{
			var b = c as Behaviour;
			if (b == null || b.awoken) return;
			b.awoken = true;
			Call(b, "Awake", null, false);
			if (b.enabled && !b.destroyed && b.go.activeInHierarchy) Call(b, "OnEnable", null, false);
		}

		internal static void AwakeTree(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray()) Awaken(c);
			foreach (var ch in go.transform.children.ToArray()) AwakeTree(ch.gameObject);
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (go.isAsset) return;
			foreach (var c in go.components.ToArray())
			{
				var b = c as Behaviour;
				if (b == null) continue;
				if (nowActive)
				{
					if (!b.awoken) Awaken(b);
					else if (b.enabled) Call(b, "OnEnable", null, false);
				}
				else
				{
					foreach (var r in coroutines) if (r.owner == c) r.done = true;
					if (b.awoken && b.enabled) Call(b, "OnDisable", null, false);
				}
			}
			foreach (var ch in go.transform.children.ToArray())
				if (ch.gameObject.activeSelf) ActiveChanged(ch.gameObject, nowActive);
		}

		internal static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name);
			go.tag = src.tag;
			go.layer = src.layer;
			go.active = src.active;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.SetParent(parent, false);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (var c in src.components)
			{
				if (c is Transform) continue;
				// A new component with its own field initializers; the public (serialized) fields are copied, as Unity does.
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.go = go;
				for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
						f.SetValue(copy, f.GetValue(c));
				if (c is Behaviour) ((Behaviour)copy).enabled = ((Behaviour)c).enabled;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (var ch in src.transform.children) CloneTree(ch.gameObject, go.transform, map);
			return go;
		}

		internal static void Remap(Dictionary<Object, Object> map)
		{
			foreach (var copy in map.Values)
			{
				if (!(copy is Component) || copy is Transform) continue;
				for (Type t = copy.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object v = f.GetValue(copy);
						Object o = v as Object;
						if (o != null && map.ContainsKey(o)) f.SetValue(copy, map[o]);
						else if (v is IList && f.FieldType.IsGenericType)
						{
							var list = (IList)Activator.CreateInstance(f.FieldType);
							foreach (var e in (IList)v) list.Add(e is Object && map.ContainsKey((Object)e) ? map[(Object)e] : e);
							f.SetValue(copy, list);
						}
					}
			}
		}

		// Calls a Unity message by name, private ones too; optional parameters take their defaults.
		internal static object Call(object target, string name, object arg, bool withArg)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null) return null;
			var ps = m.GetParameters();
			var args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++) args[i] = i == 0 && withArg && arg != null ? arg : ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
			object ret = null;
			Guard(() => ret = m.Invoke(target, args));
			return ret;
		}

		public static MethodInfo Find(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo[] found;
			if (!methods.TryGetValue(key, out found))
			{
				found = new MethodInfo[1];
				for (Type t = type; t != null && found[0] == null; t = t.BaseType)
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.IsAbstract && (found[0] == null || m.GetParameters().Length < found[0].GetParameters().Length)) found[0] = m;
				methods[key] = found;
			}
			return found[0];
		}

		internal static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				errors.Add(e);
				Debug.LogException(e);
			}
		}
	}

	public static class Time
	{
		internal static double t;
		public static float time { get { return (float)t; } }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}
	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal bool done;
		internal int startFrame;
		Stack<IEnumerator> stack = new Stack<IEnumerator>();
		static readonly object nextFrame = new object();
		object wait;
		double resumeAt;
		int waitFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			startFrame = Time.frameCount;
			stack.Push(routine);
		}

		bool Ready()
		{
			if (wait == null) return true;
			if (wait is WaitForSeconds) return Time.t >= resumeAt - 1e-6;
			if (wait is Coroutine) return ((Coroutine)wait).done;
			if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
			if (wait is WWW) return ((WWW)wait).isDone;
			return Time.frameCount > waitFrame;
		}

		internal void Tick()
		{
			while (!done)
			{
				if (owner.destroyed || !owner.go.activeInHierarchy) { done = true; return; }
				if (!Ready()) return;
				wait = null;
				IEnumerator top = stack.Peek();
				bool more = false;
				// An exception inside a routine counts as its end: a nested routine is popped and
				// the routine that yielded it goes on, whereas in Unity the exception stops the
				// whole coroutine.
				Engine.Guard(() => more = top.MoveNext());
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator) { stack.Push((IEnumerator)cur); continue; }
				if (cur is WaitForSeconds) resumeAt = Time.t + ((WaitForSeconds)cur).seconds;
				wait = cur ?? nextFrame;
				waitFrame = Time.frameCount;
				return;
			}
		}
	}

	public static class Input
	{
		internal static bool mouseUp;
		public static Vector3 mousePosition { get; internal set; }
		public static bool tapOverUI { get; internal set; }
		/// <summary>
		/// Button 0 reads as released only in the one Step after Engine.Tap, and other buttons
		/// never do; touchCount is always zero, unlike Unity on a touch device.
		/// </summary>
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
		public static int touchCount { get { return 0; } }
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed size that the host may assign, whereas in Unity the size follows the window and
		/// cannot be set through these members.
		/// </summary>
		public static int width = 1280;
		public static int height = 720;
	}

	public static class Application
	{
		public static string persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-standin", "persistent");
		public static string temporaryCachePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-standin", "cache");
		public static string dataPath = AppContext.BaseDirectory;
		public static string version = "1.0.0";
		public static bool isPlaying = true;
		public static bool isQuitting;
		public static string lastOpenedURL;
		/// <summary>
		/// Quit and OpenURL only record the call and log it, whereas Unity's player exits or opens
		/// the link; this Quit also does not write PlayerPrefs, which Unity saves on quit.
		/// </summary>
		public static void Quit() { isQuitting = true; Debug.Log("Application.Quit"); }
		public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("OpenURL " + url); }
	}

	public static class Debug
	{
		public static bool developerConsoleVisible { get; set; }
		/// <summary>
		/// Always true here, whereas Unity gives true only in the editor and development builds;
		/// every log call prints to the console and ignores its context object.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
		public static void LogException(Exception e, Object context) { LogException(e); }
		/// <summary>
		/// Break does nothing here, whereas Unity pauses the editor.
		/// </summary>
		public static void Break() { }
		public static void ClearDeveloperConsole() { }
		public static void DebugBreak() { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}
	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			// Nothing loads here: at the start of the next Engine.Step, root objects not marked to
			// keep are destroyed, sceneLoaded fires as a Single load and the operation is marked
			// done; no scene content is built, unlike Unity.
			Engine.pendingScene = sceneName;
			Engine.pendingSceneOp = new AsyncOperation();
			return Engine.pendingSceneOp;
		}
		internal static void Loaded(string name)
		{
			if (sceneLoaded != null) sceneLoaded(new Scene { name = name }, LoadSceneMode.Single);
		}
	}
}
