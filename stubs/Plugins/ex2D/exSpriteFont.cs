// Stands in for ex2D's exSpriteFont: text drawn with a bitmap font. It keeps its text and
// colours; its bounding rect is the text length times a nominal glyph size (the font's size).
using UnityEngine;

public class exSpriteFont : exSpriteBase
{
	public exBitmapFont fontInfo;
	public string text = "";
	public Color topColor = Color.white;
	public Color botColor = Color.white;
	public Color outlineColor = Color.black;
	public Color shadowColor = Color.black;

	float glyph { get { return fontInfo != null && fontInfo.size > 0 ? fontInfo.size : 32f; } }
	public override float width { get { return (text ?? "").Length * glyph * scale.x; } set { } }
	public override float height { get { return (string.IsNullOrEmpty(text) ? 0 : glyph) * scale.y; } set { } }

	public Rect boundingRect {
		get {
			float w = width, h = height, x = -w / 2, y = -h / 2;
			if (anchor == Anchor.TopLeft || anchor == Anchor.MidLeft || anchor == Anchor.BotLeft) x = 0;
			else if (anchor == Anchor.TopRight || anchor == Anchor.MidRight || anchor == Anchor.BotRight) x = -w;
			if (anchor == Anchor.TopLeft || anchor == Anchor.TopCenter || anchor == Anchor.TopRight) y = -h;
			else if (anchor == Anchor.BotLeft || anchor == Anchor.BotCenter || anchor == Anchor.BotRight) y = 0;
			return new Rect(x + offset.x, y + offset.y, w, h);
		}
	}
}
