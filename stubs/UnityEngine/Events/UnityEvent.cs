// Stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent. Not the engine; it lets the scripts run outside it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		// Listeners added from code are not copied by Instantiate; persistent calls are.
		[NonSerialized] protected readonly List<Delegate> listeners = new List<Delegate>();
		List<Object> persistent_targets = new List<Object>();
		List<string> persistent_methods = new List<string>();

		public void RemoveAllListeners() { listeners.Clear(); }

		/// <summary>Stand-in only: a persistent call as the editor saves it (an object and its method without
		/// arguments); Instantiate points the copy's call at the copied object. Persistent calls run first.</summary>
		public void AddPersistentListener(Object target, string methodName)
		{
			persistent_targets.Add(target);
			persistent_methods.Add(methodName);
		}

		protected void Raise(Action<Delegate> call)
		{
			for (int i = 0; i < persistent_targets.Count; i++)
				if (persistent_targets[i])
					persistent_targets[i].GetType().GetMethod(persistent_methods[i], System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)
						.Invoke(persistent_targets[i], null);
			// A copy, so listeners may add or remove listeners while being called.
			foreach (Delegate d in listeners.ToArray())
				call(d);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke() { Raise(d => ((UnityAction)d)()); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { Raise(d => ((UnityAction<T0>)d)(arg0)); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { Raise(d => ((UnityAction<T0, T1>)d)(arg0, arg1)); }
	}
}
