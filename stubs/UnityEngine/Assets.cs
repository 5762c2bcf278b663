// Stand-in for the Unity engine (UnityEngine): ScriptableObject, TextAsset, Resources and the art types as blank placeholders with a name; AssetStore (stand-in only) reads data assets from the data folder. Not the engine; it lets the scripts run outside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.Loaded();
			return so;
		}
		/// <summary>Awake and OnEnable, as when the engine creates or loads the asset.</summary>
		internal void Loaded()
		{
			foreach (string message in new[] { "Awake", "OnEnable" })
			{
				MethodInfo m = MonoBehaviour.FindMessage(GetType(), message);
				try { if (m != null) m.Invoke(this, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
		}
	}

	public class TextAsset : Object
	{
		string content = "";
		public TextAsset() { }
		public TextAsset(string text) { content = text ?? ""; }
		public string text { get { return content; } }
		public override string ToString() { return content; }
	}

	/// <summary>Stand-in only: the data assets, by name, from the data folder; same name and type → same instance until Reset.</summary>
	public static class AssetStore
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static ILookup<string, string> files;

		/// <summary>Environment variable NC_DATA, else the folder "data" beside the running assembly.</summary>
		public static string root
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("NC_DATA");
				return string.IsNullOrEmpty(p) ? Path.Combine(AppContext.BaseDirectory, "data") : p;
			}
		}

		internal static void Clear() { cache.Clear(); files = null; }

		static IEnumerable<string> Files(string name)
		{
			if (files == null)
				files = (Directory.Exists(root) ? Directory.GetFiles(root, "*", SearchOption.AllDirectories) : new string[0])
					.OrderBy(f => f, StringComparer.Ordinal).ToLookup(f => Path.GetFileNameWithoutExtension(f));
			return files[name];
		}

		/// <summary>A ScriptableObject from &lt;root&gt;/**/&lt;name&gt;.json (null if none), a TextAsset from &lt;root&gt;/**/&lt;name&gt;.* (null if none),
		/// a component type as a blank prefab carrying it, anything else a blank placeholder with that name.</summary>
		public static Object Load(Type type, string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			// Loading a plain Object gives the prefab: the same one as loading the GameObject.
			if (type == typeof(Object)) type = typeof(GameObject);
			string key = type.FullName + "|" + name;
			Object o;
			if (cache.TryGetValue(key, out o) && o) return o;
			o = Create(type, name);
			if (o != null) { o.name = name; cache[key] = o; }
			return o;
		}

		static Object Create(Type type, string name)
		{
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				string file = Files(name).FirstOrDefault(f => f.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
				if (file == null || type.IsAbstract) return null;
				ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
				so.name = name;
				cache[type.FullName + "|" + name] = so;
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
				so.Loaded();
				return so;
			}
			if (type == typeof(TextAsset))
			{
				string file = Files(name).FirstOrDefault();
				return file == null ? null : new TextAsset(File.ReadAllText(file));
			}
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = GameObject.Prefab(name);
				if (!typeof(Component).IsAssignableFrom(type)) return prefab;
				return prefab.GetComponent(type) ?? prefab.AddComponentSilently(type);
			}
			return type.IsAbstract ? null : (Object)Activator.CreateInstance(type, true);
		}
	}

	public static class Resources
	{
		/// <summary>
		/// Only the part after the last slash is kept, so "a/x" and "b/x" load the same asset,
		/// whereas Unity looks up the full path under the Resources folders.
		/// </summary>
		static string NameOf(string path) { return path.Substring(path.LastIndexOf('/') + 1); }
		/// <summary>
		/// A missing name gives a blank placeholder for art types such as Sprite, Texture or Font
		/// rather than null as in Unity; only ScriptableObject and TextAsset loads give null when
		/// no file matches.
		/// </summary>
		public static T Load<T>(string path) where T : Object { return AssetStore.Load(typeof(T), NameOf(path)) as T; }
		public static Object Load(string path) { return AssetStore.Load(typeof(Object), NameOf(path)); }
		/// <summary>
		/// Finishes at once and unloads nothing: the store's cache keeps every loaded asset until
		/// it is cleared.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
	}

	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Motion : Object { }
	public class AnimationClip : Motion
	{
		/// <summary>Seconds; a placeholder clip lasts one.</summary>
		public float length { get; set; } = 1f;
	}
	public class Font : Object { }

	public class Texture : Object
	{
		public virtual int width { get; set; } = 1;
		public virtual int height { get; set; } = 1;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		internal Texture2D() { }
		Color32[] Pixels { get { if (pixels == null || pixels.Length != width * height) pixels = new Color32[width * height]; return pixels; } }
		public Vector2 texelSize { get { return new Vector2(1f / width, 1f / height); } }
		/// <summary>Bilinear sample at uv (0..1), clamped at the edges.</summary>
		public Color GetPixelBilinear(float u, float v)
		{
			float x = Mathf.Clamp(u * width - 0.5f, 0f, width - 1), y = Mathf.Clamp(v * height - 0.5f, 0f, height - 1);
			int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, width - 1), y1 = Math.Min(y0 + 1, height - 1);
			Color32[] p = Pixels;
			Color bottom = Color.Lerp(p[y0 * width + x0], p[y0 * width + x1], x - x0), top = Color.Lerp(p[y1 * width + x0], p[y1 * width + x1], x - x0);
			return Color.Lerp(bottom, top, y - y0);
		}
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = color; }
		public Color32[] GetPixels32() { return (Color32[])Pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
		public void Apply() { }
	}

	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
		internal RenderTexture() { }
		public RenderTextureFormat format { get; set; }
		public static RenderTexture active { get; set; }
		/// <summary>
		/// Each call makes a new texture instead of reusing one from a pool as Unity does, and
		/// ReleaseTemporary does nothing.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer, format); }
		public static void ReleaseTemporary(RenderTexture temp) { }
		public void Release() { }
		public void DiscardContents() { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; } = new Texture2D(1, 1);
		public Rect textureRect { get { return new Rect(0f, 0f, texture.width, texture.height); } }
		/// <summary>Local bounds at 100 pixels per unit, pivot at the centre.</summary>
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(texture.width / 100f, texture.height / 100f, 0.2f)); } }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Gives a blank placeholder shader for any non-empty name, where Unity returns null for a
		/// shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return (Shader)AssetStore.Load(typeof(Shader), name); }
		/// <summary>
		/// Ignored here, while Unity sets the value for every shader.
		/// </summary>
		public static void SetGlobalVector(string name, Vector4 value) { }
	}

	/// <summary>Keeps the values set on it.</summary>
	public class Material : Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; color = source.color; values = new Dictionary<string, object>(source.values); }
		internal Material() { }
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public void SetFloat(string name, float value) { values[name] = value; }
		public void SetInt(string name, int value) { values[name] = value; }
		public void SetVector(string name, Vector4 value) { values[name] = value; }
		public void SetColor(string name, Color value) { values[name] = value; }
		public void SetTexture(string name, Texture value) { values[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { values[name + "_ST_offset"] = value; }
		public void SetTextureScale(string name, Vector2 value) { values[name + "_ST_scale"] = value; }
		/// <summary>
		/// Draws nothing and always reports success.
		/// </summary>
		public bool SetPass(int pass) { return true; }
	}

	/// <summary>Keeps its geometry; draws nothing.</summary>
	public class Mesh : Object
	{
		List<Vector3> verts = new List<Vector3>(), normals = new List<Vector3>();
		readonly Dictionary<int, List<Vector2>> uvs = new Dictionary<int, List<Vector2>>();
		readonly Dictionary<int, List<int>> tris = new Dictionary<int, List<int>>();
		public Bounds bounds { get; set; }
		public Vector3[] vertices { get { return verts.ToArray(); } set { verts = new List<Vector3>(value); } }
		public int[] triangles { get { return GetTriangles(0); } set { tris[0] = new List<int>(value); } }
		public Vector2[] uv { get { return UVs(0).ToArray(); } set { uvs[0] = new List<Vector2>(value); } }
		public Color32[] colors32 { get; set; }
		List<Vector2> UVs(int ch) { List<Vector2> l; return uvs.TryGetValue(ch, out l) ? l : new List<Vector2>(); }
		public void Clear() { verts.Clear(); normals.Clear(); uvs.Clear(); tris.Clear(); colors32 = null; }
		/// <summary>
		/// Every normal becomes Vector3.up instead of being computed from the triangles as Unity
		/// does.
		/// </summary>
		public void RecalculateNormals() { normals = verts.Select(v => Vector3.up).ToList(); }
		public void RecalculateBounds()
		{
			if (verts.Count == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts) b.Encapsulate(v);
			bounds = b;
		}
		public void GetVertices(List<Vector3> l) { l.Clear(); l.AddRange(verts); }
		public void GetNormals(List<Vector3> l) { l.Clear(); l.AddRange(normals); }
		public void GetUVs(int channel, List<Vector2> l) { l.Clear(); l.AddRange(UVs(channel)); }
		public int[] GetTriangles(int submesh) { List<int> l; return tris.TryGetValue(submesh, out l) ? l.ToArray() : new int[0]; }
		public void GetTriangles(List<int> l, int submesh) { l.Clear(); l.AddRange(GetTriangles(submesh)); }
		public void SetVertices(List<Vector3> l) { verts = new List<Vector3>(l); }
		public void SetNormals(List<Vector3> l) { normals = new List<Vector3>(l); }
		public void SetUVs(int channel, List<Vector2> l) { uvs[channel] = new List<Vector2>(l); }
		public void SetTriangles(List<int> l, int submesh) { tris[submesh] = new List<int>(l); }
	}
}
