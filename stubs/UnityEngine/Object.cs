// Stand-in for the Unity engine (UnityEngine): Object, Component, Behaviour (names, identity, destroyed objects comparing equal to null, Instantiate, Destroy, FindObjectsOfType). Not the engine; it lets the scripts run outside it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int next_id;
		readonly int instance_id = ++next_id;
		internal bool destroyed;
		string object_name = "";

		public virtual string name { get { return object_name; } set { object_name = value; } }
		/// <summary>
		/// Only stored in this stub: nothing here reads it, while in Unity the flags change whether
		/// an object is shown, edited, saved or unloaded.
		/// </summary>
		public HideFlags hideFlags { get; set; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return instance_id; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Clone(original, parent, worldPositionStays, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true, position, rotation); }

		/// <summary>Destroyed at the end of the current frame.</summary>
		public static void Destroy(Object obj) { if (!IsNull(obj)) EngineLoop.ScheduleDestroy(obj); }
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
		internal virtual void DestroyNow() { destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component c ? c.gameObject : null);
			if (IsNull(go)) return;
			go.transform.root.gameObject.scene_data = SceneManagement.SceneManager.dont_destroy;
		}

		public static T FindObjectOfType<T>() where T : Object { return Find<T>(false).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Find<T>(false).ToArray(); }

		static IEnumerable<T> Find<T>(bool inactive) where T : Object
		{
			foreach (GameObject go in GameObject.all.ToArray())
			{
				if (go.destroyed || !(inactive || go.activeInHierarchy)) continue;
				if (go is T t) yield return t;
				foreach (Component c in go.components.ToArray())
					if (c is T ct && !c.destroyed) yield return ct;
			}
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { go.GetComponents(results); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		internal override void DestroyNow() { if (!destroyed && go != null) go.RemoveComponent(this); destroyed = true; }
		/// <summary>Its object became active in the hierarchy (or it was added to an active object).</summary>
		internal virtual void ObjectActivated() { }
		/// <summary>Its object stopped being active in the hierarchy.</summary>
		internal virtual void ObjectDeactivated() { }
		/// <summary>Being destroyed (after ObjectDeactivated if it was active).</summary>
		internal virtual void Destroying() { }
	}

	public class Behaviour : Component
	{
		bool is_enabled = true;
		public bool enabled
		{
			get { return is_enabled; }
			set
			{
				if (is_enabled == value) return;
				is_enabled = value;
				if (go != null && go.activeInHierarchy && !destroyed) EnabledChanged(value);
			}
		}
		public bool isActiveAndEnabled { get { return is_enabled && go != null && go.activeInHierarchy; } }
		internal virtual void EnabledChanged(bool value) { }
	}
}
