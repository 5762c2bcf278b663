// The start: fills a scene's serialized fields the way the editor's saved scene would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace NC.Start
{
    /// <summary>
    /// Gives every serialized field that a scene leaves empty what the scene would hold: a game
    /// component of the scene being built (one per type, made on a child object when the scene has none), an
    /// engine component or a GameObject of its own, a data asset of the data folder named after its
    /// type, a blank prefab for a "prefab" field, a blank placeholder for art, an empty list. A
    /// list holds what the builder puts in it.
    /// </summary>
    public class SceneWiring
    {
        private static readonly Assembly _game = typeof(SceneWiring).Assembly;

        private readonly Dictionary<Type, Component> _shared = new Dictionary<Type, Component>();
        private readonly Queue<object> _to_wire = new Queue<object>();

        /// <summary>
        /// Registers a component made by the builder, so that the scene's other fields of its type
        /// reach it, and queues its fields.
        /// </summary>
        public T Use<T>(T component) where T : Component
        {
            for (Type t = component.GetType(); t != null && t.Assembly == _game; t = t.BaseType)
            {
                if (!_shared.ContainsKey(t))
                    _shared[t] = component;
            }
            _to_wire.Enqueue(component);
            return component;
        }

        public void WireAll()
        {
            while (_to_wire.Count > 0)
                Wire(_to_wire.Dequeue());
        }

        private void Wire(object target)
        {
            var owner = target as Component;
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null)
                        continue;
                    object value = Make(f, owner);
                    if (value != null)
                        f.SetValue(target, value);
                }
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))
                && (f.IsPublic || f.IsDefined(typeof(SerializeField)));
        }

        private object Make(FieldInfo f, Component owner)
        {
            Type type = f.FieldType;
            if (type == typeof(string))
                return string.Empty;
            // A saved list or array is never null: empty unless the builder fills it.
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(type);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return AssetStore.Load(type, type.Name);
            if (f.Name.ToLowerInvariant().Contains("prefab") && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
                return AssetStore.Load(type, f.Name.Trim('_'));
            if (type == typeof(GameObject))
                return owner != null ? Child(owner, f.Name) : null;
            if (typeof(Component).IsAssignableFrom(type))
                return type.IsAbstract || owner == null ? null : Component(type, owner, f.Name);
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                return type.IsAbstract ? null : AssetStore.Load(type, f.Name.Trim('_'));
            if (type.IsClass && !type.IsArray && !typeof(IEnumerable).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && type.IsDefined(typeof(SerializableAttribute)) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object value = Activator.CreateInstance(type);
                _to_wire.Enqueue(value);
                return value;
            }
            return null;
        }

        private static GameObject Child(Component owner, string name)
        {
            var go = new GameObject(name.Trim('_'));
            go.transform.SetParent(owner.transform, false);
            return go;
        }

        private Component Component(Type type, Component owner, string name)
        {
            if (type == typeof(Transform))
                return Child(owner, name).transform;
            if (type == typeof(RectTransform))
                return Child(owner, name).AddComponent<RectTransform>();
            Component found;
            if (type.Assembly == _game && (_shared.TryGetValue(type, out found) && found))
                return found;
            // Only the scene being built: a saved scene holds no reference into another scene.
            if (type.Assembly == _game && (found = UnityEngine.SceneManagement.SceneManager.sceneBeingBuilt.GetRootGameObjects()
                .SelectMany(go => go.GetComponentsInChildren<Component>(true)).FirstOrDefault(type.IsInstanceOfType)) != null)
                return found;
            var component = Child(owner, name).AddComponent(type);
            if (type.Assembly == _game)
                Use(component);
            return component;
        }
    }
}
