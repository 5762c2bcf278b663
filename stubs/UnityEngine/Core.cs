// Stand-in for the Unity engine (UnityEngine): Debug (prints), Application, Screen, Cursor, QualitySettings, Input (fed by the stand-in-only QueueAction), PlayerPrefs kept in a file, LayerMask, Physics. Not the engine; it lets the scripts run outside it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Debug
	{
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
		public static void Log(object message) { Console.WriteLine(Text(message)); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Console.WriteLine("[warn] " + Text(message)); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("[error] " + Text(message)); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { LogError(exception); }
		public static void LogException(Exception exception, Object context) { LogError(exception); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	public enum SystemLanguage { English = 10, French = 14, German = 15, Unknown = 43 }

	public static class Application
	{
		public static bool isPlaying { get { return true; } }
		/// <summary>Environment variable NC_SAVE_PATH, else the folder "save" beside the running assembly.</summary>
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("NC_SAVE_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(AppContext.BaseDirectory, "save");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static SystemLanguage systemLanguage
		{
			get
			{
				switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
				{
					case "fr": return SystemLanguage.French;
					case "de": return SystemLanguage.German;
					case "en": return SystemLanguage.English;
					default: return SystemLanguage.Unknown;
				}
			}
		}
		/// <summary>Ends the stand-in's frame loop (EngineLoop.quitRequested).</summary>
		public static void Quit() { EngineLoop.quitRequested = true; }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public override string ToString() { return width + " x " + height; }
	}

	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
		public static Resolution[] resolutions
		{
			get { return new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } }; }
		}
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Delete = 127, RightArrow = 275, LeftArrow = 276, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }

	/// <summary>No device: what is "down" is the action queued with QueueAction (stand-in only), one per frame.</summary>
	public static class Input
	{
		static readonly Queue<string> queue = new Queue<string>();
		static string current, previous;

		/// <summary>Stand-in only: the action is down during the next frame (one queued action per frame, in order).</summary>
		public static void QueueAction(string actionName) { queue.Enqueue(actionName); }
		/// <summary>Stand-in only.</summary>
		public static bool IsActionPressed(string name) { return Same(current, name); }
		/// <summary>Stand-in only: down this frame and not the frame before.</summary>
		public static bool WasActionPressed(string name) { return Same(current, name) && !Same(previous, name); }
		/// <summary>Stand-in only: down the frame before, not this frame.</summary>
		public static bool WasActionReleased(string name) { return Same(previous, name) && !Same(current, name); }

		static bool Same(string a, string b) { return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

		static string held;
		static int held_frames;
		/// <summary>Stand-in only: the action is held down during the next frames (a button kept pressed).</summary>
		public static void HoldAction(string actionName, int frames) { held = actionName; held_frames = frames; }

		internal static void BeginFrame()
		{
			previous = current;
			mouseMoved = mouse_moving;
			mouse_moving = false;
			if (held_frames > 0) { held_frames--; current = held; return; }
			// the same action twice in a row gets a frame up between the two presses
			current = queue.Count > 0 && !Same(previous, queue.Peek()) ? queue.Dequeue() : null;
		}
		internal static void EndFrame() { }
		internal static void Clear() { queue.Clear(); current = previous = held = null; held_frames = 0; mouse = Vector3.zero; mouseMoved = mouse_moving = false; }
		static Vector3 mouse;
		static bool mouse_moving;
		/// <summary>Stand-in only: the mouse moves to this screen position (during the next frame).</summary>
		public static void MoveMouseTo(Vector2 screenPosition) { mouse = screenPosition; mouse_moving = true; }
		/// <summary>Stand-in only: the mouse was moved for this frame.</summary>
		internal static bool mouseMoved { get; private set; }

		public static bool GetKey(KeyCode key) { return IsActionPressed(key.ToString()); }
		public static bool GetKeyDown(KeyCode key) { return WasActionPressed(key.ToString()); }
		public static bool GetKeyUp(KeyCode key) { return WasActionReleased(key.ToString()); }
		public static bool GetMouseButton(int button) { return IsActionPressed("Mouse" + button); }
		public static bool GetMouseButtonDown(int button) { return WasActionPressed("Mouse" + button); }
		public static bool GetMouseButtonUp(int button) { return WasActionReleased("Mouse" + button); }
		/// <summary>"Submit" is also the validate button (Enter, pad A).</summary>
		public static bool GetButtonDown(string buttonName) { return WasActionPressed(buttonName) || (buttonName == "Submit" && WasActionPressed("Validate")); }
		public static bool touchSupported { get { return false; } }
		public static bool anyKey { get { return current != null; } }
		public static bool anyKeyDown { get { return current != null; } }
		public static Vector3 mousePosition { get { return mouse; } }
		public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
	}

	/// <summary>Kept in persistentDataPath/playerprefs.json.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
				return values;
			}
		}
		internal static void Clear() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value; Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
	}

	public struct LayerMask
	{
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int i = names.IndexOf(layerName);
			if (i < 0) { names.Add(layerName); i = names.Count - 1; }
			return i;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	/// <summary>Colliders are their bounds: a ray hits the active, enabled colliders whose box it crosses.</summary>
	public static class Physics
	{
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
		{
			int n = 0;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (n >= results.Length) break;
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Bounds b = c.bounds;
				float near = 0f, far = maxDistance;
				for (int i = 0; i < 3 && near <= far; i++)
				{
					float o = ray.origin[i], d = ray.direction[i], lo = b.min[i], hi = b.max[i];
					if (Mathf.Abs(d) < 1e-8f) { if (o < lo || o > hi) near = far + 1f; continue; }
					float t1 = (lo - o) / d, t2 = (hi - o) / d;
					near = Mathf.Max(near, Mathf.Min(t1, t2));
					far = Mathf.Min(far, Mathf.Max(t1, t2));
				}
				if (near <= far) results[n++] = new RaycastHit { collider = c };
			}
			return n;
		}
	}

	public class Event
	{
		public static Event current { get; } = new Event();
		public Vector2 mousePosition { get; set; }
	}
}

namespace UnityEngine.Assertions
{
	// Only named in a using; nothing from it is called. A namespace with no type does not reach the referencing project.
	internal static class AssertionsNamespaceMarker { }
}
