// Stand-in for the UI extensions package (UnityEngine.UI.Extensions) and UnityEngine.UIElements: only named in usings; nothing from them is called.
namespace UnityEngine.UI.Extensions
{
	// A namespace with no type does not reach the referencing project.
	internal static class ExtensionsNamespaceMarker { }
}

namespace UnityEngine.UIElements
{
	internal static class UIElementsNamespaceMarker { }
}
