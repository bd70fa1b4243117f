// Stand-in for the Unity engine: the types and members that the game's scripts call, and the
// engine's player loop as plain code. Engine is the host's side: the start registers scene builders
// and prefabs with it and runs frames. Nothing is drawn and no sound is made.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;

		static bool Alive(Object o) { return (object)o != null && !o.destroyed; }
		public static bool operator ==(Object a, Object b) { return Alive(a) ? (object)a == b : !Alive(b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }
		public override bool Equals(object o) { return (object)this == o; }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// Unity destroys at the end of the frame, takes the children along and removes a destroyed
		/// component from its object; here the object dies at once, its children live on and a
		/// destroyed component is never removed.
		/// </summary>
		public static void Destroy(Object o) {
			o.destroyed = true;
			if (o is GameObject go) {
				foreach (var c in go.components) c.destroyed = true;
				Engine.objects.Remove(go);
			}
		}

		/// <summary>
		/// Marks only this object, so LoadScene still destroys its children; Unity keeps the whole
		/// hierarchy.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) {
			(o as GameObject ?? ((Component)o).gameObject).persistent = true;
		}

		// Copies a GameObject with its components' fields and wakes the copy.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			// Unlike Unity, children are not copied, rotation is ignored, and fields pointing at
			// the source's own objects keep pointing there, where Unity remaps them to the clone.
			var source = (GameObject)original;
			var go = new GameObject(source.name + "(Clone)");
			go.transform.position = position;
			go.transform.localScale = source.transform.localScale;
			foreach (var c in source.components) {
				var copy = (Component)c.MemberwiseClone();
				if (copy is MonoBehaviour mb) {
					mb.started = false;
					mb.coroutines = new List<Coroutine>();
				}
				go.Attach(copy);
			}
			return go;
		}
	}

	public class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool persistent;
		public readonly Transform transform;
		public bool activeSelf = true;

		public GameObject(string name) {
			this.name = name;
			transform = new Transform { gameObject = this };
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) { activeSelf = value; }

		/// <summary>
		/// The Transform is not in components, so GetComponent&lt;Transform&gt;() gives null here,
		/// while Unity returns it.
		/// </summary>
		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public T AddComponent<T>() where T : Component, new() {
			var c = new T();
			Attach(c);
			return c;
		}

		internal void Attach(Component c) {
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb) {
				// Awake runs even on an inactive object; Unity waits until the object becomes
				// active.
				if (Engine.sleeping != null) Engine.sleeping.Add(mb);
				else mb.Call("Awake");
			}
		}

		// Calls the named method on each MonoBehaviour, with the value when the method takes one.
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			// The options are ignored: a missing receiver is silent even with RequireReceiver,
			// where Unity logs an error.
			foreach (var mb in components.OfType<MonoBehaviour>().ToArray()) {
				var m = mb.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (m != null)
					m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value });
			}
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
		internal List<Coroutine> coroutines = new List<Coroutine>();

		public Camera camera { get { return GetComponent<Camera>(); } }

		// Runs the coroutine up to its first yield at once, as the engine does.
		public Coroutine StartCoroutine(IEnumerator routine) {
			var c = new Coroutine(routine);
			coroutines.Add(c);
			c.Resume();
			return c;
		}

		internal void Call(string method) {
			GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null)?.Invoke(this, null);
		}

		internal void StepCoroutines() {
			foreach (var c in coroutines.ToArray()) {
				if (!this) return;
				c.Step();
			}
			coroutines.RemoveAll(c => c.done);
		}
	}

	public class Coroutine {
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		float wait;
		Coroutine waitFor;
		internal bool done;

		internal Coroutine(IEnumerator routine) { stack.Push(routine); }

		internal void Step() {
			if (waitFor != null) {
				if (!waitFor.done) return;
				waitFor = null;
			}
			else if (wait > 0) {
				wait -= Time.deltaTime;
				if (wait > 0) return;
			}
			Resume();
		}

		internal void Resume() {
			while (stack.Count > 0) {
				var top = stack.Peek();
				if (!top.MoveNext()) {
					stack.Pop();
					continue;
				}
				if (top.Current is IEnumerator nested) {
					stack.Push(nested);
					continue;
				}
				if (top.Current is WaitForSeconds w) wait = w.seconds;
				else waitFor = top.Current as Coroutine;
				return;
			}
			done = true;
		}
	}

	public class WaitForSeconds {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Transform : Component {
		public Transform parent;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Vector3 eulerAngles;

		public Vector3 position {
			// Ignores the parent's scale and rotation, which Unity's world position includes.
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public void Rotate(Vector3 angles) { eulerAngles = eulerAngles + angles; }
	}

	public class Sprite : Object {
		public readonly Rect rect;
		public Sprite(string name, float width, float height) {
			this.name = name;
			rect = new Rect(0, 0, width, height);
		}
	}

	public class SpriteRenderer : Behaviour {
		public Sprite sprite;
		public Color color = new Color(1, 1, 1, 1);
		public string sortingLayerName = "Default";
		public int sortingOrder;

		// One world unit is 100 pixels of the sprite.
		public Bounds bounds {
			get {
				var p = transform.position;
				var s = transform.localScale;
				var half = new Vector3(sprite.rect.width / 200 * s.x, sprite.rect.height / 200 * s.y, 0);
				return new Bounds { min = p - half, max = p + half };
			}
		}
	}

	public class Collider2D : Behaviour { }
	public class Camera : Behaviour { public float orthographicSize = 5; }
	public class GUILayer : Behaviour { }
	public class AudioClip : Object { }

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float pitch = 1;
		public bool mute;
		public bool isPlaying;
		/// <summary>
		/// isPlaying stays true until Stop, whereas Unity clears it when a non-looping clip ends.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { }
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Bounds { public Vector3 min, max; }

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static readonly Vector3 forward = new Vector3(0, 0, 1);
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
	}

	public struct Quaternion { public static readonly Quaternion identity = new Quaternion(); }

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public static class Mathf {
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Math.Clamp(t, 0, 1); }
	}

	public static class Random {
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) { return random.Next(min, max); }
	}

	public static class Time {
		public static float deltaTime;
		public static float timeScale = 1;
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public static class Application {
		public static int targetFrameRate;
		public static void LoadLevel(string name) { Engine.levelToLoad = name; }
		public static void OpenURL(string url) { Console.WriteLine("open URL " + url); }
	}

	public static class Resources {
		static readonly Dictionary<string, Sprite[]> loaded = new Dictionary<string, Sprite[]>();

		/// <summary>
		/// A path with no registered prefab throws KeyNotFoundException, where Unity returns null;
		/// the type is ignored.
		/// </summary>
		public static Object Load(string path, Type type) { return Engine.prefabs[path]; }

		// Loads the images in Resources/path beside the program, in name order; a PNG's size is
		// read from its header.
		public static T[] LoadAll<T>(string path) where T : Object {
			if (!loaded.TryGetValue(path, out var sprites)) {
				var files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", path), "*.png");
				Array.Sort(files, StringComparer.Ordinal);
				sprites = files.Select(f => {
					var b = File.ReadAllBytes(f);
					return new Sprite(Path.GetFileNameWithoutExtension(f), b[18] << 8 | b[19], b[22] << 8 | b[23]);
				}).ToArray();
				loaded[path] = sprites;
			}
			return sprites.Cast<T>().ToArray();
		}
	}

	// Values live in a file whose path is the setting PLAYERPREFS (default playerprefs.txt).
	public static class PlayerPrefs {
		static Dictionary<string, int> values;

		static string FilePath { get { return Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "playerprefs.txt"; } }

		static Dictionary<string, int> Values {
			get {
				if (values == null)
					values = File.Exists(FilePath)
						? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
						: new Dictionary<string, int>();
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return Values.TryGetValue(key, out var v) ? v : 0; }
		public static void SetInt(string key, int value) { Values[key] = value; }
		/// <summary>
		/// Nothing reaches the file until Save; Unity also writes the values when the application
		/// quits.
		/// </summary>
		public static void Save() { File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value)); }
		internal static void Reload() { values = null; }
	}

	// Sign-in stand-in: Authenticate succeeds unless a test sets fails; userName is the setting
	// PLAYER_NAME; ReportScore keeps the best score per board and answers success.
	public static class Social {
		public static readonly LocalUser localUser = new LocalUser();
		public static readonly Dictionary<string, long> scores = new Dictionary<string, long>();

		public static void ReportScore(long score, string board, Action<bool> callback) {
			scores[board] = Math.Max(score, scores.TryGetValue(board, out var s) ? s : 0);
			callback(true);
		}
	}

	public class LocalUser {
		public bool authenticated;
		public bool fails;
		public string userName { get { return Environment.GetEnvironmentVariable("PLAYER_NAME") ?? "Player"; } }

		public void Authenticate(Action<bool> callback) {
			authenticated = !fails;
			callback(authenticated);
		}
	}

	// The host's side of the engine: scenes, prefabs and the player loop.
	public static class Engine {
		public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		public static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		public static readonly List<GameObject> objects = new List<GameObject>();
		internal static string levelToLoad;
		internal static List<MonoBehaviour> sleeping;

		// A prefab lives outside the scene: it gets no frames and survives scene loads.
		public static void AddPrefab(GameObject go) {
			objects.Remove(go);
			prefabs[go.name] = go;
		}

		// Destroys all but the kept objects, builds the scene, then wakes its components.
		public static void LoadScene(string name) {
			levelToLoad = null;
			foreach (var go in objects.ToArray())
				if (!go.persistent) Object.Destroy(go);
			sleeping = new List<MonoBehaviour>();
			scenes[name]();
			var wake = sleeping;
			sleeping = null;
			foreach (var mb in wake)
				if (mb) mb.Call("Awake");
		}

		public static void Frame() {
			// A fixed sixtieth of a second times timeScale, not the measured time that Unity uses.
			Time.deltaTime = Time.timeScale / 60f;
			var live = new List<MonoBehaviour>();
			// A disabled behaviour's coroutines pause here, while in Unity they keep running until
			// the object is deactivated or destroyed.
			foreach (var go in objects.ToArray())
				foreach (var mb in go.components.OfType<MonoBehaviour>()) {
					if (!go.activeInHierarchy) mb.coroutines.Clear();
					else if (mb.enabled) live.Add(mb);
				}
			foreach (var mb in live)
				if (mb && !mb.started) {
					mb.started = true;
					mb.Call("Start");
				}
			foreach (var mb in live)
				if (mb) mb.Call("Update");
			foreach (var mb in live)
				if (mb) mb.StepCoroutines();
			if (levelToLoad != null) LoadScene(levelToLoad);
		}

		public static void Run(float seconds) {
			for (int i = (int)Math.Round(seconds * 60); i > 0; i--) Frame();
		}

		// Back to a new process's state, for tests.
		public static void Reset() {
			foreach (var go in objects.ToArray()) Object.Destroy(go);
			prefabs.Clear();
			levelToLoad = null;
			Time.timeScale = 1;
			PlayerPrefs.Reload();
			Social.scores.Clear();
			Social.localUser.authenticated = Social.localUser.fails = false;
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour { public string text; }
}

namespace UnityEngine.Events {
	// The scripts import this namespace and use nothing from it.
	public class UnityEvent { }
}
