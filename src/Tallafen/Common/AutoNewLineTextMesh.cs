using System.Text;
using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// TextMesh text that breaks into lines no wider than the width given to Init. Widths are
	/// estimated from the font size: a full-width character is one glyph, others half of one.
	/// </summary>
	[RequireComponent(typeof(TextMesh))]
	public class AutoNewLineTextMesh : MonoBehaviour
	{
		private const int DEFAULT_FONT_SIZE = 16;	// fontSize 0 はフォントの既定サイズ

		private TextMesh m_TextMesh;
		private float m_MaxWidth;
		private string m_Text = string.Empty;

		/// <summary>改行前の文字列</summary>
		public string Text { get { return m_Text; } }

		private TextMesh TextMesh
		{
			get
			{
				if (m_TextMesh == null)
				{
					m_TextMesh = GetComponent<TextMesh>();
				}
				return m_TextMesh;
			}
		}

		public void Init(float width)
		{
			m_MaxWidth = width;
		}

		public void SetText(string text)
		{
			m_Text = text != null ? text : string.Empty;
			TextMesh.text = m_MaxWidth > 0f ? Wrap(m_Text) : m_Text;
		}

		public void SetAlphaColor(float alpha)
		{
			Color c = TextMesh.color;
			TextMesh.color = new Color(c.r, c.g, c.b, alpha);
		}

		/// <summary>行数 × 行の高さ</summary>
		public float Height()
		{
			if (string.IsNullOrEmpty(TextMesh.text))
			{
				return 0f;
			}
			return TextMesh.text.Split('\n').Length * GlyphSize(TextMesh);
		}

		private string Wrap(string text)
		{
			float glyph = GlyphSize(TextMesh);
			var result = new StringBuilder();
			float lineWidth = 0f;
			foreach (char c in text)
			{
				if (c == '\n')
				{
					result.Append(c);
					lineWidth = 0f;
					continue;
				}
				float w = CharWidth(c, glyph);
				if (lineWidth > 0f && lineWidth + w > m_MaxWidth)
				{
					result.Append('\n');
					lineWidth = 0f;
				}
				result.Append(c);
				lineWidth += w;
			}
			return result.ToString();
		}

		/// <summary>
		/// One glyph in local units: characterSize tenths of the font size.
		/// </summary>
		public static float GlyphSize(TextMesh textMesh)
		{
			int fontSize = textMesh.fontSize > 0 ? textMesh.fontSize : DEFAULT_FONT_SIZE;
			return textMesh.characterSize * fontSize * 0.1f;
		}

		public static float CharWidth(char c, float glyph)
		{
			return c < 0x2000 ? glyph * 0.5f : glyph;
		}

		/// <summary>The width of the widest line.</summary>
		public static float TextWidth(TextMesh textMesh, string text)
		{
			float glyph = GlyphSize(textMesh);
			float max = 0f;
			foreach (string line in text.Split('\n'))
			{
				float w = 0f;
				foreach (char c in line)
				{
					w += CharWidth(c, glyph);
				}
				max = Mathf.Max(max, w);
			}
			return max;
		}
	}
}
