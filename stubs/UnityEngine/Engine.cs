// Stand-in for the Unity engine: scene loading and the frame loop, time, input, random numbers and the log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement {
	/// <summary>
	/// The host builds a scene with CreateScene and new GameObjects, loads it (Awake on every active
	/// component), then runs frames.
	/// </summary>
	public static class SceneManager {
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Object> toDestroy = new List<Object>();
		internal static bool loaded;
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static void CreateScene() {
			roots.Clear();
			toDestroy.Clear();
			loaded = false;
			Time.time = Time.deltaTime = 0;
			Time.frameCount = 0;
			Input.Reset();
			Shader.globals.Clear();
		}

		public static void LoadScene() {
			loaded = true;
			foreach (GameObject g in roots.ToList()) Awaken(g);
		}

		/// <summary>Pending Starts, FixedUpdate, Update, LateUpdate, then the frame's destroys.</summary>
		public static void RunFrame(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;
			List<Component> pending;
			while ((pending = Live().Where(c => !c.started).ToList()).Count > 0)
				foreach (Component c in pending) {
					c.started = true;
					Call(c, "Start");
				}
			// FixedUpdate runs once per frame here, unlike Unity, which runs it zero or more times
			// per frame to keep a fixed time step.
			foreach (string phase in new[] { "FixedUpdate", "Update", "LateUpdate" })
				foreach (Component c in Live().ToList())
					if (c.started && IsLive(c)) Call(c, phase);
			foreach (Object o in toDestroy.ToList()) Remove(o);
			toDestroy.Clear();
		}

		internal static IEnumerable<GameObject> ActiveObjects() => roots.ToList().SelectMany(g => Tree(g, true));
		static IEnumerable<GameObject> Tree(GameObject g, bool activeOnly) =>
			activeOnly && !g.active ? Enumerable.Empty<GameObject>() : new[] { g }.Concat(g.transform.children.ToList().SelectMany(c => Tree(c.gameObject, activeOnly)));
		static IEnumerable<Component> Live() => ActiveObjects().SelectMany(g => g.components.ToList()).Where(IsLive);
		static bool IsLive(Component c) => !c.destroyed && c.gameObject.activeInHierarchy && (c is not Behaviour b || b.enabled);

		internal static void Awaken(GameObject g) {
			if (!loaded) return;
			foreach (GameObject o in Tree(g, true).ToList())
				foreach (Component c in o.components.ToList()) Awake(c);
		}

		internal static void Awake(Component c) {
			if (c.awoken) return;
			c.awoken = true;
			Call(c, "Awake");
		}

		static void Remove(Object o) {
			if (o is GameObject g) {
				g.transform.parent?.children.Remove(g.transform);
				roots.Remove(g);
				foreach (GameObject d in Tree(g, false)) {
					d.destroyed = true;
					foreach (Component c in d.components) c.destroyed = true;
				}
			} else if (o is Component c) {
				c.gameObject.components.Remove(c);
			}
			o.destroyed = true;
		}

		// Like the engine, an exception in one callback is logged and the frame goes on.
		static void Call(Component c, string name) {
			if (!methods.TryGetValue((c.GetType(), name), out MethodInfo m)) {
				for (Type t = c.GetType(); m == null && t != null; t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[(c.GetType(), name)] = m;
			}
			try {
				m?.Invoke(c, null);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}
	}
}

namespace UnityEngine {
	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	/// <summary>Keys and axes are set by the host, as the player's devices would.</summary>
	public static class Input {
		static readonly HashSet<string> keys = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static bool GetKey(string name) => keys.Contains(name);
		/// <summary>
		/// An axis that was never set reads 0 in this stub, unlike Unity, which raises an error for
		/// an axis that is not set up.
		/// </summary>
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;
		public static void SetKey(string name, bool down) { if (down) keys.Add(name); else keys.Remove(name); }
		public static void SetAxis(string axisName, float value) => axes[axisName] = value;
		internal static void Reset() { keys.Clear(); axes.Clear(); }
	}

	public static class Random {
		static System.Random random = new System.Random();
		public static void InitState(int seed) => random = new System.Random(seed);
		/// <summary>
		/// NextDouble never returns 1, so value stays below 1, unlike Unity, whose Random.value can
		/// be exactly 1.
		/// </summary>
		public static float value => (float)random.NextDouble();
		public static float Range(float min, float max) => min + (max - min) * value;
		// The maximum is excluded; an empty range gives the minimum.
		public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogException(Exception e) => Log(e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

	public static class Application {
		/// <summary>
		/// Always reports LinuxPlayer, unlike Unity, which reports the platform the game actually
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
	}

	public static class Screen {
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
	}
}
