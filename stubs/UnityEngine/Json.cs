// Stand-in for the Unity engine (UnityEngine): JsonUtility with the engine's field rules, handed on to Newtonsoft.Json; references to assets are written as the asset's name. Not the engine; it lets the scripts run outside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldsResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
		});

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			StringWriter sw = new StringWriter();
			using (JsonTextWriter w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
				serializer.Serialize(w, obj);
			return sw.ToString();
		}
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object o = Activator.CreateInstance(type, true);
			serializer.Populate(new StringReader(json), o);
			return o;
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			serializer.Populate(new StringReader(json), objectToOverwrite);
		}

		/// <summary>Types the engine serializes: primitives, strings, enums, [Serializable] classes and structs, asset references, and arrays / List of those.</summary>
		internal static bool Serializable(Type t, bool element = false)
		{
			if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
			Type e = ElementOf(t);
			if (e != null) return !element && Serializable(e, true);
			if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || IsSystem(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}
		static bool IsSystem(Type t) { return t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.")); }
		internal static Type ElementOf(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		}

		/// <summary>Public fields and [SerializeField] fields, base class first, in declaration order.</summary>
		internal static List<FieldInfo> Fields(Type type)
		{
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
			return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))
				.ToList();
		}

		sealed class UnityFieldsResolver : DefaultContractResolver
		{
			static readonly AssetNameConverter by_name = new AssetNameConverter();

			protected override List<MemberInfo> GetSerializableMembers(Type objectType) { return Fields(objectType).Cast<MemberInfo>().ToList(); }

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				p.Ignored = false;
				Type ft = ((FieldInfo)member).FieldType, et = ElementOf(ft);
				if (typeof(Object).IsAssignableFrom(ft)) p.Converter = by_name;
				else if (et != null && typeof(Object).IsAssignableFrom(et)) p.ItemConverter = by_name;
				return p;
			}

			protected override JsonContract CreateContract(Type objectType)
			{
				// the engine's objects and [Serializable] types are written field by field, even if they are enumerable
				if (!objectType.IsPrimitive && objectType != typeof(string) && ElementOf(objectType) == null
					&& (typeof(Object).IsAssignableFrom(objectType) || (objectType.IsDefined(typeof(SerializableAttribute), false) && !IsSystem(objectType) && !objectType.IsEnum)))
					return CreateObjectContract(objectType);
				return base.CreateContract(objectType);
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract c = base.CreateObjectContract(objectType);
				if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
					c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
				c.OnDeserializedCallbacks.Add(FillNulls);
				return c;
			}

			/// <summary>As the engine: after reading, no serialized string, array, list or class field is left null.</summary>
			static void FillNulls(object o, StreamingContext context)
			{
				foreach (FieldInfo f in Fields(o.GetType()))
				{
					if (f.GetValue(o) != null) continue;
					Type t = f.FieldType;
					if (t == typeof(string)) f.SetValue(o, "");
					else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
					else if (!typeof(Object).IsAssignableFrom(t) && !t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
						f.SetValue(o, Activator.CreateInstance(t, true));
				}
			}
		}

		/// <summary>An asset reference is written as the asset's name and read back through AssetStore.</summary>
		sealed class AssetNameConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer s)
			{
				Object o = value as Object;
				// Unity's JsonUtility writes an object reference as an instance ID, not as a name,
				// so JSON written by one does not read back the same reference in the other.
				if (o) writer.WriteValue(o.name); else writer.WriteNull();
			}
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer s)
			{
				if (reader.TokenType == JsonToken.String) return AssetStore.Load(objectType, (string)reader.Value);
				if (reader.TokenType != JsonToken.Null) reader.Skip();
				return null;
			}
		}
	}
}
