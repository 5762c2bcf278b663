// Stand-in for the Unity engine (UnityEngine): the serialization attributes. Not the engine; it lets the scripts run outside it.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
