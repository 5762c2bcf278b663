// Stand-in for the Unity engine (UnityEngine.UI): layout groups, layout element, scroll rect. Not the engine; it lets the scripts run outside it: they hold their values; a horizontal group lays out its children.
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

	/// <summary>Lays its active children out side by side (by their rect widths and the spacing), centred on it.</summary>
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		void LateUpdate()
		{
			var children = new System.Collections.Generic.List<RectTransform>();
			foreach (Transform t in transform) if (t.gameObject.activeSelf && t is RectTransform rt) children.Add(rt);
			float width = -spacing;
			foreach (RectTransform rt in children) width += rt.rect.width + spacing;
			float x = -width / 2f;
			foreach (RectTransform rt in children)
			{
				rt.localPosition = new Vector3(x + rt.rect.width * rt.pivot.x, 0f, rt.localPosition.z);
				x += rt.rect.width + spacing;
			}
		}
	}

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
