// Stand-in for the Unity engine (UnityEngine): the frame loop and Time (stand-in only: EngineLoop runs frames in the engine's order). Not the engine; it lets the scripts run outside it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>Stand-in only: the length of one frame (scaled by timeScale for deltaTime).</summary>
		public static float fixedStepDelta = 1f / 30f;
		public static float timeScale = 1f;
		internal static double now;
		public static float deltaTime { get { return fixedStepDelta * timeScale; } }
		public static float unscaledDeltaTime { get { return fixedStepDelta; } }
		public static float time { get { return (float)now; } }
		public static int frameCount { get; internal set; }
	}

	/// <summary>Stand-in only: runs the engine's frames.</summary>
	public static class EngineLoop
	{
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> to_destroy = new List<Object>();

		public static bool quitRequested;
		/// <summary>Raised every frame after the coroutines, with Time.deltaTime.</summary>
		public static event Action<float> FrameUpdate;
		/// <summary>Raised by Reset, after every object is gone.</summary>
		public static event Action OnReset;

		internal static void ScheduleDestroy(Object obj) { if (!to_destroy.Contains(obj)) to_destroy.Add(obj); }

		static IEnumerable<MonoBehaviour> Live()
		{
			foreach (GameObject go in GameObject.all.ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour m && m.live && !m.destroyed) yield return m;
		}

		static void Call(string message, bool needStarted)
		{
			foreach (MonoBehaviour m in Live().Where(x => x.HasMessage(message)).ToArray())
				if (m.live && !m.destroyed && (m.started || !needStarted)) m.Send(message);
		}

		static void Resume(bool endOfFrame)
		{
			// a coroutine waiting on one that ends in this pass goes on in the same frame
			for (bool stepped = true, first = true; stepped; first = false)
			{
				stepped = false;
				foreach (Coroutine c in coroutines.ToArray())
					if (c.AtEndOfFrame == endOfFrame && c.Ready && (first || c.WaitsOnCoroutine)) { c.Step(); stepped = true; }
			}
			coroutines.RemoveAll(c => c.done);
		}

		/// <summary>One frame: pending scene loads, Start, Update, coroutines, FrameUpdate, LateUpdate, end of frame (WaitForEndOfFrame, destroys, the texts come on screen shown), then Time advances.</summary>
		public static void RunFrame()
		{
			Input.BeginFrame();
			SceneManagement.SceneManager.Progress();
			for (MonoBehaviour[] pending; (pending = Live().Where(m => !m.started).ToArray()).Length > 0;)
				foreach (MonoBehaviour m in pending) if (m.live && !m.started) m.RunStart();
			Call("FixedUpdate", true);
			Call("Update", true);
			Resume(false);
			if (FrameUpdate != null) FrameUpdate(Time.deltaTime);
			Call("LateUpdate", true);
			Resume(true);
			Object[] doomed = to_destroy.ToArray();
			to_destroy.Clear();
			foreach (Object d in doomed) if (d) d.DestroyNow();
			UI.UIOutput.Drawn();
			Input.EndFrame();
			Time.now += Time.deltaTime;
			Time.frameCount++;
		}

		/// <summary>Runs n frames (fewer if Application.Quit is called); returns the number run.</summary>
		public static int RunFrames(int n)
		{
			int i = 0;
			for (; i < n && !quitRequested; i++) RunFrame();
			return i;
		}

		/// <summary>Runs frames until cond is true (checked before each frame); false if maxFrames ran out or Quit was called first.</summary>
		public static bool RunUntil(Func<bool> cond, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (cond()) return true;
				if (quitRequested) return false;
				RunFrame();
			}
			return cond();
		}

		public static void RunUntilQuit(int maxFrames = int.MaxValue)
		{
			for (int i = 0; i < maxFrames && !quitRequested; i++) RunFrame();
			if (quitRequested) Call("OnApplicationQuit", false);
		}

		/// <summary>The end of the program, as when the player quits: OnApplicationQuit, then every object is destroyed (OnDisable, OnDestroy).</summary>
		public static void Quit()
		{
			Call("OnApplicationQuit", false);
			DestroyAll();
		}

		static void DestroyAll()
		{
			foreach (GameObject go in GameObject.all.ToArray()) if (go.transform.parent == null) go.DestroyNow();
		}

		/// <summary>Destroys every object and clears scenes, assets, PlayerPrefs cache, input and time; raises OnReset.</summary>
		public static void Reset()
		{
			DestroyAll();
			GameObject.all.Clear();
			coroutines.Clear();
			to_destroy.Clear();
			SceneManagement.SceneManager.Clear();
			AssetStore.Clear();
			PlayerPrefs.Clear();
			Input.Clear();
			quitRequested = false;
			Time.now = 0;
			Time.timeScale = 1f;
			Time.frameCount = 0;
			if (OnReset != null) OnReset();
		}
	}
}
