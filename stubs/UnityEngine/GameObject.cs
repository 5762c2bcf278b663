// Stand-in for the Unity engine (UnityEngine): GameObject (components, active state, tag, layer, scene) and the cloning behind Instantiate. Not the engine; it lets the scripts run outside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal SceneManager.SceneData scene_data;
		bool active_self = true, asset;
		Transform tr;

		/// <summary>A blank prefab asset: outside every scene, never live; Instantiate makes live copies.</summary>
		internal static GameObject Prefab(string name)
		{
			GameObject go = new GameObject(name);
			go.asset = true;
			go.scene_data = null;
			all.Remove(go);
			return go;
		}

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			scene_data = SceneManager.SceneForNewObject();
			tr = components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? new RectTransform() : new Transform();
			tr.go = this;
			this.components.Add(tr);
			all.Add(this);
			foreach (Type t in components)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity rejects a tag that is not defined in
		/// the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Scene scene { get { return new Scene(tr.root.gameObject.scene_data); } }
		public bool activeSelf { get { return active_self; } }
		public bool activeInHierarchy { get { return !tr.root.go.asset && ActiveInTree; } }
		/// <summary>Active in its own tree: what component look-ups use, so that they also work on a prefab asset.</summary>
		bool ActiveInTree { get { return active_self && !destroyed && (tr.parent_tr == null || tr.parent_tr.go.ActiveInTree); } }

		public void SetActive(bool value)
		{
			if (active_self == value || destroyed) return;
			bool was = activeInHierarchy;
			active_self = value;
			if (was != activeInHierarchy) { if (value) Activated(); else Deactivated(); }
		}
		internal void SetActiveSilently(bool value) { active_self = value; }

		internal void Activated()
		{
			if (SceneManager.Defers(this)) return;
			foreach (Component c in components.ToArray())
				if (!c.destroyed && activeInHierarchy) c.ObjectActivated();
			foreach (Transform child in tr.children.ToArray())
				if (child.go.active_self && activeInHierarchy) child.go.Activated();
		}
		internal void Deactivated()
		{
			foreach (Component c in components.ToArray())
				if (!c.destroyed) c.ObjectDeactivated();
			foreach (Transform child in tr.children.ToArray())
				if (child.go.active_self) child.go.Deactivated();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(RectTransform).IsAssignableFrom(type))
			{
				if (tr is RectTransform) return tr;
				RectTransform rt = new RectTransform();
				rt.CopyFrom(tr);
				rt.go = this;
				components[0] = rt;
				tr = rt;
				return rt;
			}
			if (typeof(Transform).IsAssignableFrom(type)) return tr;
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (activeInHierarchy && !SceneManager.Defers(this)) c.ObjectActivated();
			return c;
		}
		internal Component AddComponentSilently(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			return c;
		}
		internal void RemoveComponent(Component c)
		{
			if (c is Transform) return;
			if (activeInHierarchy) c.ObjectDeactivated();
			c.Destroying();
			c.destroyed = true;
			components.Remove(c);
		}

		public T GetComponent<T>() { foreach (Component c in components) if (c is T t && !c.destroyed) return t; return default(T); }
		public Component GetComponent(Type type) { foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}
		void Collect<T>(List<T> list, bool inactive)
		{
			if (!inactive && !ActiveInTree) return;
			list.AddRange(GetComponents<T>());
			foreach (Transform child in tr.children) child.go.Collect(list, inactive);
		}
		public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }
		/// <summary>
		/// Private here, so callers outside this class can reach only GetComponentInParent; Unity
		/// also offers GetComponentsInParent publicly.
		/// </summary>
		T[] GetComponentsInParent<T>()
		{
			List<T> list = new List<T>();
			for (Transform t = tr; t != null; t = t.parent_tr)
				if (t.go.ActiveInTree) list.AddRange(t.go.GetComponents<T>());
			return list.ToArray();
		}

		/// <summary>An active object by name, or by path ("a/b") from a root.</summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in all.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (name.Contains("/"))
				{
					string p = name.TrimStart('/');
					int i = p.IndexOf('/');
					if (go.tr.parent_tr != null || go.name != p.Substring(0, i)) continue;
					Transform t = go.tr.Find(p.Substring(i + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				else if (go.name == name) return go;
			}
			return null;
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			if (activeInHierarchy) Deactivated();
			Transform p = tr.parent_tr;
			DestroyTree();
			if (p != null) p.children.Remove(tr);
			tr.parent_tr = null;
		}
		void DestroyTree()
		{
			foreach (Transform child in tr.children.ToArray()) child.go.DestroyTree();
			foreach (Component c in components.ToArray()) { c.Destroying(); c.destroyed = true; }
			destroyed = true;
			all.Remove(this);
		}
	}

	/// <summary>Instantiate: copies objects and their serialized fields and, for a GameObject, its components and children.
	/// References into the copied hierarchy point to the copies; lists, arrays and [Serializable] class values are copied, other references shared.</summary>
	static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, null);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so) so.Loaded();
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CreateTree(src, map);
			root.SetActiveSilently(false);
			foreach (KeyValuePair<Object, Object> kv in map.ToArray())
				if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
			root.name = src.name + "(Clone)";
			if (parent != null) root.transform.SetParent(parent, worldStays);
			if (pos.HasValue) { root.transform.position = pos.Value; root.transform.rotation = rot.Value; }
			root.SetActive(src.activeSelf);
			return map[original];
		}

		static GameObject CreateTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			go.SetActiveSilently(false);
			go.tag = src.tag; go.layer = src.layer; go.hideFlags = src.hideFlags;
			map[src] = go;
			foreach (Component c in src.components)
			{
				if (c.destroyed) continue;
				if (c is Transform) { if (c is RectTransform) go.AddComponent(typeof(RectTransform)); map[c] = go.transform; }
				else map[c] = go.AddComponentSilently(c.GetType());
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject cc = CreateTree(child.go, map);
				cc.transform.parent_tr = go.transform;
				go.transform.children.Add(cc.transform);
			}
			go.SetActiveSilently(src.activeSelf);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> field_cache = new Dictionary<Type, FieldInfo[]>();

		/// <summary>Serialized fields (public or [SerializeField]); the stand-in's own types copy all their fields.</summary>
		internal static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] fs;
			if (field_cache.TryGetValue(type, out fs)) return fs;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool own = t.Assembly == typeof(Object).Assembly;
					if (!f.IsDefined(typeof(NonSerializedAttribute), false)
						&& (own || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && JsonUtility.Serializable(f.FieldType)))) list.Add(f);
				}
			fs = list.ToArray();
			field_cache[type] = fs;
			return fs;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
				f.SetValue(to, Remap(f.GetValue(from), map, depth));
		}

		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) { Object m; return map != null && map.TryGetValue(o, out m) ? m : o; }
			// A [Serializable] struct of the game is copied field by field below, so its references into the hierarchy are remapped too.
			if (v is string || v is Delegate || (v.GetType().IsValueType && (v.GetType().IsPrimitive || v.GetType().IsEnum || v.GetType().Assembly == typeof(object).Assembly
				|| !v.GetType().IsDefined(typeof(SerializableAttribute), false)))) return v;
			if (v is Array a)
			{
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map, depth), i);
				return n;
			}
			if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) n.Add(Remap(e, map, depth));
				return n;
			}
			Type t = v.GetType();
			if (depth < 10 && t.IsDefined(typeof(SerializableAttribute), false) && JsonUtility.Serializable(t))
			{
				object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			return v;
		}
	}
}
