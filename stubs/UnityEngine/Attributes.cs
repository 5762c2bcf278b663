// Stand-in for the Unity engine (UnityEngine): the serialization attributes. Not the engine; it lets the scripts run outside it.
using System;

namespace UnityEngine
{
	public sealed class SerializeField : Attribute { }
}

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// The given types are dropped in this stub, unlike Unity's RequireComponent, which stores
		/// them in m_Type0 and m_Type1.
		/// </summary>
		public RequireComponent(Type type) { }
		public RequireComponent(Type type, Type type2) { }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
		public int order { get; set; }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SelectionBaseAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute { public readonly string menuItem; public ContextMenu(string itemName) { menuItem = itemName; } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		/// <summary>
		/// This stub drops both bounds, unlike Unity's RangeAttribute, which keeps them in readonly
		/// min and max fields.
		/// </summary>
		public RangeAttribute(float min, float max) { }
	}
	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
