// Stand-in for the Unity engine (UnityEngine.UI): layout groups, layout element, scroll rect. Not the engine; it lets the scripts run outside it: they hold their values and lay out nothing.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childControlWidth { get; set; } = true;
		public bool childControlHeight { get; set; } = true;
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class LayoutElement : UIBehaviour
	{
		public float preferredHeight { get; set; } = -1f;
	}

	public class ScrollRect : UIBehaviour
	{
		public Scrollbar verticalScrollbar { get; set; }
	}
}
