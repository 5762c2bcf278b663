// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes registered by name with a builder (stand-in only: RegisterScene); loading runs the builder, unloading destroys the scene's objects. Not the engine; it lets the scripts run outside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal Action perform;
		internal float step = 0.3f;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal readonly SceneManager.SceneData data;
		internal Scene(SceneManager.SceneData data) { this.data = data; }
		public string name { get { return data != null ? data.name : null; } }
		public string path { get { return data != null ? data.name : ""; } }
		public int buildIndex { get { return data != null ? data.build_index : -1; } }
		public bool isLoaded { get { return data != null && data.loaded; } }
		public bool IsValid() { return data != null; }
		public GameObject[] GetRootGameObjects()
		{
			SceneManager.SceneData d = data;
			return GameObject.all.Where(g => g.transform.parent == null && g.scene_data == d).ToArray();
		}
		public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
		public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
		public override bool Equals(object o) { return o is Scene s && s.data == data; }
		public override int GetHashCode() { return data != null ? data.GetHashCode() : 0; }
	}

	public static class SceneManager
	{
		internal sealed class SceneData
		{
			internal string name;
			internal int build_index = -1;
			internal bool loaded;
		}

		static readonly List<KeyValuePair<string, Action<Scene>>> registered = new List<KeyValuePair<string, Action<Scene>>>();
		static readonly List<SceneData> loaded = new List<SceneData>();
		static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
		internal static readonly SceneData dont_destroy = new SceneData { name = "DontDestroyOnLoad", loaded = true };
		static SceneData active, building;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;

		/// <summary>Stand-in only: loading the scene `name` creates it and runs builder; its new root objects belong to it.</summary>
		public static void RegisterScene(string name, Action<Scene> builder)
		{
			registered.RemoveAll(r => r.Key == name);
			registered.Add(new KeyValuePair<string, Action<Scene>>(name, builder));
		}
		/// <summary>Stand-in only: the scene whose builder is running (invalid Scene when none).</summary>
		public static Scene sceneBeingBuilt { get { return new Scene(building); } }

		/// <summary>While a scene's builder runs, its objects wait for Awake/OnEnable until the builder is done (the fields are set first, as in a scene load).</summary>
		internal static bool Defers(GameObject go) { return building != null && go.transform.root.gameObject.scene_data == building; }

		internal static SceneData SceneForNewObject()
		{
			if (building != null) return building;
			if (active == null)
			{
				active = new SceneData { name = "Untitled", loaded = true };
				loaded.Add(active);
			}
			return active;
		}

		internal static void Clear()
		{
			registered.Clear(); loaded.Clear(); operations.Clear();
			active = building = null;
			sceneLoaded = null; sceneUnloaded = null;
		}

		static string NameOf(string nameOrPath) { return Path.GetFileNameWithoutExtension(nameOrPath); }

		public static int sceneCount { get { return loaded.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene(loaded[index]); }
		public static Scene GetActiveScene() { return new Scene(active); }
		public static bool SetActiveScene(Scene scene)
		{
			if (scene.data == null || !scene.data.loaded) return false;
			active = scene.data;
			return true;
		}
		public static Scene GetSceneByName(string name) { return new Scene(loaded.FirstOrDefault(s => s.name == NameOf(name))); }
		public static Scene GetSceneByPath(string path) { return GetSceneByName(path); }

		/// <summary>Loads at the start of the next frame, as the engine does (after earlier pending loads).</summary>
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = LoadSceneAsync(sceneName, mode);
			if (op != null) op.step = 0.9f;
		}

		/// <summary>Progress climbs by 0.3 a frame to 0.9; activation (building the scene) waits for allowSceneActivation.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			string name = NameOf(sceneName);
			int index = registered.FindIndex(r => r.Key == name);
			if (index < 0)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			op.perform = () => Build(name, index, mode);
			operations.Add(op);
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
		/// <summary>Unloads at the start of the next frame (after earlier pending loads).</summary>
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			SceneData d = scene.data;
			if (d == null || !d.loaded || !loaded.Contains(d)) return null;
			AsyncOperation op = new AsyncOperation { step = 0.9f };
			op.perform = () => Unload(d);
			operations.Add(op);
			return op;
		}

		/// <summary>Called by EngineLoop at the start of each frame.</summary>
		internal static void Progress()
		{
			foreach (AsyncOperation op in operations.ToArray())
			{
				op.progress = Math.Min(0.9f, op.progress + op.step);
				if (op.progress < 0.9f || !op.allowSceneActivation) break;
				operations.Remove(op);
				op.perform();
				op.progress = 1f;
				op.isDone = true;
			}
		}

		static void Build(string name, int index, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (SceneData s in loaded.ToArray()) Unload(s);
			SceneData d = new SceneData { name = name, build_index = index };
			loaded.Add(d);
			SceneData outer = building;
			building = d;
			try { registered[index].Value(new Scene(d)); }
			finally { building = outer; }
			d.loaded = true;
			Console.WriteLine("[scene] " + name + " loaded");
			foreach (GameObject go in new Scene(d).GetRootGameObjects())
				if (go.activeInHierarchy) go.Activated();
			if (mode == LoadSceneMode.Single || active == null) active = d;
			if (sceneLoaded != null) sceneLoaded(new Scene(d), mode);
		}

		static void Unload(SceneData d)
		{
			if (!loaded.Remove(d)) return;
			foreach (GameObject go in new Scene(d).GetRootGameObjects()) go.DestroyNow();
			d.loaded = false;
			Console.WriteLine("[scene] " + d.name + " unloaded");
			if (active == d) active = loaded.FirstOrDefault();
			if (sceneUnloaded != null) sceneUnloaded(new Scene(d));
		}
	}
}
