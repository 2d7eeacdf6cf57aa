using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// TextMesh text that shrinks its character size so it fits m_MaxWidth (0 = no limit),
	/// starting again from the original size on each SetText.
	/// </summary>
	[RequireComponent(typeof(TextMesh))]
	public class AutoResizeTextMesh : MonoBehaviour
	{
		[SerializeField]
		private float m_MaxWidth;

		private TextMesh m_TextMesh;
		private float m_DefaultCharacterSize;
		private string m_Text = string.Empty;

		public string Text { get { return m_Text; } }

		private TextMesh TextMesh
		{
			get
			{
				if (m_TextMesh == null)
				{
					m_TextMesh = GetComponent<TextMesh>();
					m_DefaultCharacterSize = m_TextMesh.characterSize;
				}
				return m_TextMesh;
			}
		}

		public void SetText(string text)
		{
			m_Text = text != null ? text : string.Empty;
			TextMesh.characterSize = m_DefaultCharacterSize;
			TextMesh.text = m_Text;
			if (m_MaxWidth <= 0f)
			{
				return;
			}
			float width = AutoNewLineTextMesh.TextWidth(TextMesh, m_Text);
			if (width > m_MaxWidth)
			{
				TextMesh.characterSize = m_DefaultCharacterSize * m_MaxWidth / width;
			}
		}

		public void SetAlphaColor(float alpha)
		{
			Color c = TextMesh.color;
			TextMesh.color = new Color(c.r, c.g, c.b, alpha);
		}
	}
}
