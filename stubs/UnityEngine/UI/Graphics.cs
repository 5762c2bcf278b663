// Stand-in for the Unity engine (UnityEngine.UI): graphics (Graphic, Image, RawImage, Text). Not the engine; it lets the scripts run outside it: they hold their values and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		private static Material s_DefaultMaterial;
		private Material m_Material;

		public virtual Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform ?? gameObject.AddComponent<RectTransform>(); } }
		public static Material defaultGraphicMaterial { get { return s_DefaultMaterial ?? (s_DefaultMaterial = new Material(Shader.Find("UI/Default"))); } }
		public virtual Material material { get { return m_Material ?? defaultGraphicMaterial; } set { m_Material = value; } }

		/// <summary>Stand-in only: the text it shows (null but for texts, which are the only graphics queued to be drawn).</summary>
		internal virtual string shownText { get { return null; } }
		/// <summary>Stand-in only: a new text is printed at the end of the frame, if it is on screen then.</summary>
		internal void Show() { if (shownText != null && !UIOutput.drawn.Contains(this)) UIOutput.drawn.Add(this); }
		/// <summary>A text that comes on screen, or back on screen, is shown at the end of the frame.</summary>
		protected virtual void OnEnable() { Show(); }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		private float m_FillAmount = 1f;

		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic
	{
		private string m_Text = string.Empty;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				string next = value ?? string.Empty;
				if (next == m_Text) return;
				m_Text = next;
				Show();
			}
		}
		internal override string shownText { get { return m_Text; } }
		public int fontSize { get; set; } = 14;
	}

	/// <summary>What the UI shows is printed: at the end of each frame, when the screen is drawn, one line per active text component
	/// whose text changed or that came on screen during the frame.</summary>
	internal static class UIOutput
	{
		internal static void Shown(Behaviour text_component, string text)
		{
			if (string.IsNullOrEmpty(text) || !text_component.isActiveAndEnabled) return;
			Console.WriteLine("[UI] " + text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
		}

		/// <summary>The graphics to draw at the end of the frame.</summary>
		internal static readonly List<Graphic> drawn = new List<Graphic>();
		/// <summary>The end of the frame: each text to draw is shown once it has started (its object's scripts have set its text by then),
		/// if it is still on screen.</summary>
		internal static void Drawn()
		{
			foreach (Graphic g in drawn.ToArray())
				if (g.started || !g.isActiveAndEnabled) { drawn.Remove(g); Shown(g, g.shownText); }
		}
	}
}
