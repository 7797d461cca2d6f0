/*
 * Stand-in for the Unity engine's object model and player loop: a plain scene of game objects with
 * components, parent/child transforms and behaviours. Nothing is rendered. PlayerLoop.Frame is the
 * engine's frame: the host calls it once per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine {
	public enum HideFlags { None = 0, HideAndDontSave = 61 }

	public class Object {
		public string name { get; set; }
		public HideFlags hideFlags { get; set; }
		/// <summary>
		/// Does nothing in this stub; Unity moves the object into a scene that survives scene
		/// loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }
		// Copies the object with its components and its whole child tree under parent.
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)(Object)((GameObject)(Object)original).Clone(parent);
		// Textures are the only objects destroyed here; the garbage collector frees them.
		public static void Destroy(Object obj) { }
		/// <summary>
		/// Only the object's own activeSelf is checked, so a component under an inactive parent is
		/// still found; Unity skips objects inactive in the hierarchy.
		/// </summary>
		public static T FindObjectOfType<T>() where T : Object => GameObject.all.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
	}

	public class GameObject : Object {
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; } = true;

		// A Transform type among components (RectTransform) takes the place of the plain Transform.
		public GameObject(string name, params Type[] components) {
			this.name = name; all.Add(this);
			// Only the first Transform type listed is attached and any other types are ignored,
			// whereas Unity adds every listed component.
			Attach((Transform)Activator.CreateInstance(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform)));
		}
		void Attach(Component c) { c.gameObject = this; components.Add(c); if (c is Transform t) transform = t; }

		public T AddComponent<T>() where T : Component, new() {
			var c = new T(); Attach(c);
			if (c is MonoBehaviour b) PlayerLoop.Add(b, true);
			return c;
		}
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive) =>
			!activeSelf && !includeInactive ? new T[0] : components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
		public void SetActive(bool value) { activeSelf = value; }

		internal GameObject Clone(Transform parent) {
			var go = new GameObject(name + "(Clone)") { activeSelf = activeSelf };
			go.components.Clear();
			foreach (var c in components) {
				var copy = c.CopyTo(go); go.Attach(copy);
				// Copied behaviours get no Awake here; Unity sends Awake to the behaviours of an
				// active instantiated object.
				if (copy is MonoBehaviour b) PlayerLoop.Add(b, false);
			}
			go.transform.parent = parent;
			foreach (var child in transform.children.ToList()) child.gameObject.Clone(go.transform);
			return go;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
		internal virtual Component CopyTo(GameObject go) => (Component)MemberwiseClone();
	}

	public class Transform : Component {
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Transform parent {
			get => parentTransform;
			set { parentTransform?.children.Remove(this); parentTransform = value; value?.children.Add(this); }
		}
		public Transform Find(string n) => children.FirstOrDefault(t => t.gameObject.name == n);
		public int GetSiblingIndex() => parentTransform.children.IndexOf(this);
		public void SetSiblingIndex(int index) { parentTransform.children.Remove(this); parentTransform.children.Insert(index, this); }
		internal override Component CopyTo(GameObject go) {
			var t = (Transform)base.CopyTo(go); t.parentTransform = null; t.children = new List<Transform>(); return t;
		}
	}

	public class RectTransform : Transform {
		public Vector2 anchoredPosition { get; set; }
	}

	public class MonoBehaviour : Component {
		public void StartCoroutine(IEnumerator routine) { PlayerLoop.Step(routine); }
	}

	// The engine's frame: Start once on new behaviours, Update, coroutines that yielded on an earlier
	// frame, then OnGUI for a layout and a repaint event. Messages are called by name, as Unity does.
	public static class PlayerLoop {
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
		static readonly List<(IEnumerator routine, int frame)> routines = new List<(IEnumerator, int)>();
		static int frame;

		internal static void Add(MonoBehaviour b, bool awake) { behaviours.Add(b); if (awake) Send(b, "Awake"); }
		static void Send(MonoBehaviour b, string message) =>
			b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
		/// <summary>
		/// Whatever the routine yields is ignored and it resumes on the next frame, so waits such
		/// as WaitForSeconds that Unity honours take one frame here.
		/// </summary>
		internal static void Step(IEnumerator routine) { if (routine.MoveNext()) routines.Add((routine, frame)); }

		public static void Frame() {
			foreach (var b in behaviours.ToList()) if (started.Add(b)) Send(b, "Start");
			// Update and OnGUI go to every registered behaviour, even on deactivated objects,
			// where Unity skips inactive ones.
			foreach (var b in behaviours.ToList()) Send(b, "Update");
			foreach (var r in routines.Where(r => r.frame < frame).ToList()) { routines.Remove(r); Step(r.routine); }
			GUI.Calls.Clear();
			foreach (var type in new[] { EventType.Layout, EventType.Repaint }) {
				Event.current.type = type;
				foreach (var b in behaviours.ToList()) Send(b, "OnGUI");
			}
			Keyboard.current.pressed.Clear();
			frame++;
		}
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	}

	public struct Color32 {
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		static byte Byte(float v) => (byte)Math.Round(Math.Clamp(v, 0, 1) * 255);
		public static implicit operator Color32(Color c) => new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
	}

	public static class Mathf {
		public static int Max(int a, int b) => Math.Max(a, b);
		public static int RoundToInt(float f) => (int)Math.Round(f);
	}

	public static class Time {
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
	}

	public static class Screen {
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}
}
