// Stand-in for the Unity engine (UnityEngine): MonoBehaviour (messages found by reflection, coroutines) and the yield instructions. Not the engine; it lets the scripts run outside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, live, started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static MethodInfo FindMessage(Type type, string name)
		{
			Dictionary<string, MethodInfo> d;
			if (!messages.TryGetValue(type, out d)) messages[type] = d = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			if (d.TryGetValue(name, out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			d[name] = m;
			return m;
		}
		internal bool HasMessage(string name) { return FindMessage(GetType(), name) != null; }

		/// <summary>Calls a message (Awake, Update...) if the script has it; an exception is logged, as the engine does.</summary>
		internal object Send(string name)
		{
			MethodInfo m = FindMessage(GetType(), name);
			if (m == null) return null;
			try { return m.Invoke(this, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		internal override void ObjectActivated()
		{
			if (!awoken) { awoken = true; Send("Awake"); }
			if (enabled && !live && !destroyed && go.activeInHierarchy) { live = true; Send("OnEnable"); }
		}
		internal override void ObjectDeactivated()
		{
			if (live) { live = false; Send("OnDisable"); }
			StopAllCoroutines();
		}
		internal override void EnabledChanged(bool value)
		{
			if (!awoken) return; // Awake is still pending (scene being built): OnEnable follows it
			if (value && !live) { live = true; Send("OnEnable"); }
			else if (!value && live) { live = false; Send("OnDisable"); }
		}
		internal override void Destroying()
		{
			StopAllCoroutines();
			if (awoken) Send("OnDestroy");
		}
		internal void RunStart()
		{
			started = true;
			if (Send("Start") is IEnumerator e) StartCoroutine(e);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!go.activeInHierarchy || destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			coroutines.Add(c);
			EngineLoop.coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines.ToArray()) if (c.routine == routine) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }
	}

	public class YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>A running coroutine: resumed by EngineLoop after Update (or at the end of the frame for WaitForEndOfFrame).</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		object waiting;
		float resume_time;
		int yield_frame;
		internal bool AtEndOfFrame { get { return waiting is WaitForEndOfFrame; } }
		internal bool WaitsOnCoroutine { get { return waiting is Coroutine; } }

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
		}

		internal bool Ready
		{
			get
			{
				if (done) return false;
				if (Time.frameCount == yield_frame && !(waiting is WaitForEndOfFrame) && !(waiting is Coroutine)) return false;
				if (waiting == null) return true;
				if (waiting is WaitForSeconds) return Time.time >= resume_time;
				if (waiting is Coroutine c) return c.done;
				if (waiting is AsyncOperation a) return a.isDone;
				if (waiting is CustomYieldInstruction y) return !y.keepWaiting;
				return true;
			}
		}

		/// <summary>Runs the routine to its next yield.</summary>
		internal void Step()
		{
			if (done) return;
			waiting = null;
			bool more;
			try { more = routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more) { Stop(); return; }
			object y = routine.Current;
			yield_frame = Time.frameCount;
			if (y is WaitForSeconds w) resume_time = Time.time + w.seconds;
			else if (y is IEnumerator e && !(y is CustomYieldInstruction))
			{
				Coroutine child = new Coroutine(owner, e);
				owner.coroutines.Add(child);
				EngineLoop.coroutines.Add(child);
				child.Step();
				y = child;
			}
			waiting = y;
		}
	}
}
