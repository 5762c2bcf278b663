// Stand-in for TextMesh Pro (TMPro): text components, text info, font assets, dropdown. Not the package; it lets the scripts run outside the engine: texts hold their values, draw nothing, and their text info is computed from the text.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	/// <summary>
	/// TextMesh Pro's FontStyles has more flags after Underline, such as LowerCase (8), UpperCase
	/// (16) and Strikethrough (64); this stub has only these four.
	/// </summary>
	[Flags]
	public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

	[Flags]
	public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

	public abstract class TMP_Asset : ScriptableObject { }

	public class TMP_FontAsset : TMP_Asset { }

	public struct TMP_CharacterInfo
	{
		public char character;
		public int index;
		public int lineNumber;
		public bool isVisible;
		public int vertexIndex;
		public int materialReferenceIndex;
	}

	public struct TMP_LineInfo
	{
		public int characterCount;
		public int firstCharacterIndex;
		public int lastCharacterIndex;
	}

	public struct TMP_LinkInfo
	{
		internal string id;
		internal string linkText;
		public int linkTextfirstCharacterIndex;
		public int linkTextLength;
		public string GetLinkID() { return id; }
		public string GetLinkText() { return linkText; }
	}

	public struct TMP_MeshInfo
	{
		public Color32[] colors32;
	}

	public class TMP_TextInfo
	{
		public int characterCount;
		public int lineCount;
		public int linkCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

		/// <summary>Characters of the text without its rich-text tags; lines end at line breaks (no wrapping: nothing is laid out); one quad of four vertices per visible character.</summary>
		internal void Build(string text, Color32 color)
		{
			var chars = new List<TMP_CharacterInfo>();
			var lines = new List<TMP_LineInfo>();
			var links = new List<TMP_LinkInfo>();
			int visible = 0, line_start = 0, link_start = -1;
			string link_id = null;
			var link_text = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				// Any text between '<' and the next '>' is dropped as a tag here, whether it is a
				// known tag or not. TextMesh Pro drops only the tags it recognises and shows an
				// unknown one, such as "<foo>", as plain characters.
				int close = c == '<' ? text.IndexOf('>', i + 1) : -1;
				if (close > i + 1)
				{
					string tag = text.Substring(i + 1, close - i - 1);
					if (tag.StartsWith("link=", StringComparison.OrdinalIgnoreCase))
					{
						link_id = tag.Substring(5).Trim('"', '\'');
						link_start = chars.Count;
						link_text.Clear();
					}
					else if (tag.Equals("/link", StringComparison.OrdinalIgnoreCase) && link_id != null)
					{
						links.Add(new TMP_LinkInfo { id = link_id, linkText = link_text.ToString(), linkTextfirstCharacterIndex = link_start, linkTextLength = chars.Count - link_start });
						link_id = null;
					}
					i = close;
					continue;
				}
				bool is_visible = !char.IsWhiteSpace(c) && !char.IsControl(c);
				chars.Add(new TMP_CharacterInfo { character = c, index = i, lineNumber = lines.Count, isVisible = is_visible, vertexIndex = visible * 4 });
				if (is_visible) visible++;
				if (link_id != null) link_text.Append(c);
				if (c == '\n')
				{
					lines.Add(new TMP_LineInfo { firstCharacterIndex = line_start, lastCharacterIndex = chars.Count - 1, characterCount = chars.Count - line_start });
					line_start = chars.Count;
				}
			}
			if (line_start < chars.Count)
				lines.Add(new TMP_LineInfo { firstCharacterIndex = line_start, lastCharacterIndex = chars.Count - 1, characterCount = chars.Count - line_start });

			characterInfo = chars.ToArray();
			characterCount = characterInfo.Length;
			lineInfo = lines.ToArray();
			lineCount = lineInfo.Length;
			linkInfo = links.ToArray();
			linkCount = linkInfo.Length;
			var colors = new Color32[visible * 4];
			for (int v = 0; v < colors.Length; v++) colors[v] = color;
			meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } };
		}
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		private string m_text = string.Empty;
		[NonSerialized] private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();
		[NonSerialized] private bool m_textInfoDirty = true;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				string next = value ?? string.Empty;
				if (next == m_text) return;
				m_text = next;
				m_textInfoDirty = true;
				Show();
			}
		}
		internal override string shownText { get { return m_text; } }

		public override Color color { get { return base.color; } set { base.color = value; m_textInfoDirty = true; } }
		public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
		public TMP_FontAsset font { get; set; }
		public FontStyles fontStyle { get; set; }
		public float fontSize { get; set; } = 36f;
		public float fontSizeMin { get; set; } = 18f;
		public float fontSizeMax { get; set; } = 72f;
		public bool enableAutoSizing { get; set; }
		public Vector4 margin { get; set; }
		public int maxVisibleCharacters { get; set; } = 99999;

		/// <summary>Computed from the text when first asked for after a change (or on ForceMeshUpdate).</summary>
		public TMP_TextInfo textInfo
		{
			get
			{
				if (m_textInfoDirty) ForceMeshUpdate();
				return m_textInfo;
			}
		}

		public void ForceMeshUpdate()
		{
			m_textInfo.Build(m_text, color);
			m_textInfoDirty = false;
		}

		/// <summary>
		/// This stub has an empty body. In TextMesh Pro this method copies the changed parts of
		/// textInfo.meshInfo, such as colors32, onto the mesh.
		/// </summary>
		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }

	public static class TMP_TextUtilities
	{
		/// <summary>Nothing is drawn, so no link is ever under a position.</summary>
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
	}

	/// <summary>The text-mesh dropdown: the same as the UI one here, since neither draws.</summary>
	public class TMP_Dropdown : UnityEngine.UI.Dropdown { }
}
