// Stand-in for the Unity engine (not available here): assets, audio, prefs, web requests, camera, 2D colliders and picking, headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public byte[] bytes { get; internal set; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}
	public class Texture : Object { public int width, height; }
	public class Texture2D : Texture { }
	public class AudioClip : Object { public float length { get; internal set; } }

	public static class Resources
	{
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		/// <summary>
		/// The request is already done when it returns, with the asset loaded at once, whereas
		/// Unity's request finishes on a later frame.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { asset = Load(path, type), isDone = true, progress = 1f }; }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }

		public static Object Load(string path, Type type)
		{
			string key = path + "|" + type.Name;
			Object found;
			if (cache.TryGetValue(key, out found) && found != null) return found;
			string name = Path.GetFileName(path);
			string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
			string file = Directory.Exists(dir) ? Array.Find(Directory.GetFiles(dir), f => Path.GetFileNameWithoutExtension(f) == name) : null;
			if (file != null && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
			{
				byte[] data = File.ReadAllBytes(file);
				switch (Path.GetExtension(file).ToLowerInvariant())
				{
					case ".wav": found = new AudioClip { length = WavLength(data) }; break;
					// A picture gives a Texture2D whose width and height stay at zero, whereas
					// Unity's texture holds the image and its real size.
					case ".png": case ".jpg": found = new Texture2D(); break;
					default: found = new TextAsset { bytes = data }; break;
				}
				found.name = name;
			}
			else if (typeof(Component).IsAssignableFrom(type))
			{
				var go = new GameObject(name, true);
				if (file != null) Build(go, file);
				Component c = type == typeof(Transform) ? go.transform : go.AddRaw(type);
				Fill(c, 0);
				found = c;
			}
			else if (type == typeof(GameObject))
				found = new GameObject(name, true);
			if (found != null && !type.IsInstanceOfType(found)) found = null;
			if (found != null) cache[key] = found;
			return found;
		}

		/// <summary>
		/// The clip holds only a length, taken from the byte rate at offset 28 of the standard
		/// 44-byte WAV header: 88244 bytes at 44100 bytes a second gives 2 seconds, whereas Unity
		/// decodes the audio itself.
		/// </summary>
		static float WavLength(byte[] d)
		{
			if (d.Length < 44) return 0f;
			int byteRate = BitConverter.ToInt32(d, 28);
			return byteRate > 0 ? (d.Length - 44) / (float)byteRate : 0f;
		}

		// A prefab that is missing art: its public view fields point at the child of their name that its view holds,
		// else at blank child objects, as the prefab would hold.
		static void Fill(Component c, int depth)
		{
			foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				Type t = f.FieldType;
				bool isGo = t == typeof(GameObject);
				if ((!isGo && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract)) || (f.GetValue(c) as Object) != null) continue;
				Transform child = Find(c.transform, f.Name);
				if (child == null)
				{
					child = new GameObject(f.Name, true).transform;
					child.SetParent(c.transform, false);
				}
				f.SetValue(c, isGo ? child.gameObject : t == typeof(Transform) ? child : child.GetComponent(t) ?? child.gameObject.AddRaw(t));
				if (depth < 1) foreach (var m in child.gameObject.GetComponents<MonoBehaviour>()) Fill(m, depth + 1);
			}
		}

		static Transform Find(Transform t, string name)
		{
			Transform found = t.Find(name);
			foreach (var ch in t.children) found = found ?? Find(ch, name);
			return found;
		}

		// The view that a prefab holds, from its layout file (Resources/UI/<prefab>.txt): one line an object,
		// "path [Component ...] [hidden] [field=value ...]"; a value goes to the last component named before it.
		static void Build(GameObject root, string file)
		{
			foreach (string line in File.ReadAllLines(file))
			{
				string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 0) continue;
				Transform parent = root.transform;
				string[] path = w[0].Split('/');
				for (int i = 0; i < path.Length - 1; i++) parent = parent.Find(path[i]);
				var go = new GameObject(path[path.Length - 1], true);
				go.transform.SetParent(parent, false);
				Component last = null;
				for (int i = 1; i < w.Length; i++)
				{
					string[] kv = w[i].Split('=');
					if (w[i] == "hidden") go.SetActive(false);
					else if (kv.Length == 1) last = go.AddRaw(TypeOf(w[i]));
					else
					{
						FieldInfo f = last.GetType().GetField(kv[0]);
						f.SetValue(last, Convert.ChangeType(kv[1], f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
					}
				}
			}
		}

		static Type TypeOf(string name)
		{
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
				if (t != null) return t;
			}
			return null;
		}
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		double end;
		public float volume = 1f;
		public bool loop;
		public AudioClip clip;
		public AudioClip lastOneShot { get; private set; }
		public bool isPlaying { get { return playing && (loop || Time.t < end); } }
		public void Play() { playing = true; end = Time.t + (clip != null ? clip.length : 0f); }
		public void Stop() { playing = false; }
		/// <summary>
		/// No sound is made and volumeScale is ignored, whereas Unity plays the clip at that
		/// volume; only the clip and the time it would end are recorded.
		/// </summary>
		public void PlayOneShot(AudioClip c, float volumeScale = 1f) { lastOneShot = c; playing = true; end = Math.Max(end, Time.t + c.length); }
	}

	public class Animation : Behaviour
	{
		public bool isPlaying;
		/// <summary>
		/// Play always returns true and isPlaying stays true until Stop, whereas Unity returns
		/// false when there is no clip to play and clears isPlaying when the clip ends.
		/// </summary>
		public bool Play() { isPlaying = true; return true; }
		public void Stop() { isPlaying = false; }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
					values = System.IO.File.Exists(File) ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();
				return values;
			}
		}
		internal static void Reload() { values = null; }
		static string Get(string key) { string v; return Values.TryGetValue(key, out v) ? v : null; }
		static void Set(string key, string v) { Values[key] = v; }
		public static int GetInt(string key, int def = 0) { string v = Get(key); return v == null ? def : int.Parse(v); }
		public static string GetString(string key, string def = "") { return Get(key) ?? def; }
		public static void SetInt(string key, int v) { Set(key, v.ToString()); }
		public static void SetString(string key, string v) { Set(key, v); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			System.IO.File.WriteAllText(File, System.Text.Json.JsonSerializer.Serialize(Values));
		}
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		Task task;
		public string url { get; private set; }
		public byte[] bytes { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return task.IsCompleted; } }
		public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }

		public WWW(string url)
		{
			this.url = url;
			bytes = new byte[0];
			task = Get();
		}
		async Task Get()
		{
			try
			{
				var r = await http.GetAsync(url);
				bytes = await r.Content.ReadAsByteArrayAsync();
				if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
			}
			catch (Exception e) { error = e.Message; }
		}
		public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
		public void Dispose() { }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public int cullingMask = -1;
		public static Camera main
		{
			get
			{
				foreach (var go in Engine.Live())
					if (go.tag == "MainCamera" && go.activeInHierarchy)
					{
						var c = go.GetComponent<Camera>();
						if (c != null && c.enabled) return c;
					}
				return null;
			}
		}
		float Aspect { get { return (float)Screen.width / Screen.height; } }
		/// <summary>
		/// The camera is taken as orthographic and unrotated, and the input z comes back unchanged,
		/// whereas Unity reads it as a distance in front of the camera; at 1280x720 with size 5,
		/// screen x 1280 gives the camera's x plus 5 × 1.78 ≈ 8.89.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x / Screen.width * 2f - 1f) * orthographicSize * Aspect, c.y + (p.y / Screen.height * 2f - 1f) * orthographicSize, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			return new Vector3(((w.x - c.x) / (orthographicSize * Aspect) + 1f) / 2f * Screen.width, ((w.y - c.y) / orthographicSize + 1f) / 2f * Screen.height, w.z - c.z);
		}
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 w = ScreenToWorldPoint(p);
			return new Ray(new Vector3(w.x, w.y, transform.position.z), Vector3.forward);
		}
	}

	public abstract class Collider2D : Behaviour
	{
		public Vector2 offset;
		public bool isTrigger;
		protected Vector3 Center { get { return transform.TransformPoint(offset); } }
		// The shape in world units: a box's half size rounded by a radius (a box has no radius, a circle no box).
		protected virtual Vector2 Half { get { return Vector2.zero; } }
		protected virtual float Radius { get { return 0f; } }
		public bool OverlapPoint(Vector2 p) { return Gap(p, Half, Radius) <= 0f; }
		internal bool Overlaps(Collider2D o) { return Gap(o.Center, Half + o.Half, Radius + o.Radius) < 0f; }
		float Gap(Vector2 p, Vector2 h, float r)
		{
			Vector3 c = Center;
			float x = Math.Max(Math.Abs(p.x - c.x) - h.x, 0f), y = Math.Max(Math.Abs(p.y - c.y) - h.y, 0f);
			return (float)Math.Sqrt(x * x + y * y) - r;
		}
	}
	// A body that moves through 2D physics: only a pair in which one collider has one on its object or a parent raises trigger messages.
	public class Rigidbody2D : Component { }
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		/// <summary>
		/// The box stays aligned to the world axes, so the object's rotation is ignored, unlike
		/// Unity's box, which turns with its object.
		/// </summary>
		protected override Vector2 Half { get { Vector3 s = transform.lossyScale; return new Vector2(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y)) * 0.5f; } }
	}
	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		protected override float Radius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public float distance;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
	}

	public static class Physics2D
	{
		// The nearest enabled collider under the ray's point on the layers of the mask (a 2D ray along z).
		public static RaycastHit2D GetRayIntersection(Ray ray, float distance = float.PositiveInfinity, int layerMask = -1)
		{
			var hit = new RaycastHit2D();
			foreach (var go in Engine.Live())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (var c in go.GetComponents<Collider2D>())
				{
					// Depth is only the object's z minus the ray origin's z, and the ray's
					// direction is not used, whereas Unity measures the hit along the ray.
					float d = go.transform.position.z - ray.origin.z;
					if (!c.enabled || d > distance || !c.OverlapPoint(ray.origin)) continue;
					if (hit.collider == null || d < hit.distance) hit = new RaycastHit2D { collider = c, point = ray.origin, distance = d };
				}
			}
			return hit;
		}
	}
}
