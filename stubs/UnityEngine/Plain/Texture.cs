// Stand-in for UnityEngine.Texture, Texture2D and Sprite: sizes (read from image headers) and rects are kept;
// no pixels are decoded and nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_width, m_height;
		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D() : this(0, 0) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			m_width = width; m_height = height;
		}

		// Reads the size from a PNG (IHDR) or JPEG (SOF) header; as in Unity, bytes that are neither give an 8x8
		// texture and false.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ReadImageSize(data, out w, out h)) { m_width = m_height = 8; return false; }
			m_width = w; m_height = h;
			return true;
		}

		internal static bool ReadImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null) return false;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G' && d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length && d[i] == 0xFF)
				{
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}

		// Shelf packing of the textures into this one (at most maximumAtlasSize square, scaled down to fit);
		// returns their UV rects in the order given.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048, bool makeNoLongerReadable = false)
		{
			var places = new List<Rect>();
			float x = 0, y = 0, shelf = 0, usedW = 1, usedH = 1;
			foreach (Texture2D t in textures)
			{
				float tw = t != null ? t.width : 0, th = t != null ? t.height : 0;
				if (x > 0 && x + tw > maximumAtlasSize) { x = 0; y += shelf + padding; shelf = 0; }
				places.Add(new Rect(x, y, tw, th));
				x += tw + padding; shelf = Math.Max(shelf, th);
				usedW = Math.Max(usedW, x - padding); usedH = Math.Max(usedH, y + shelf);
			}
			float f = Math.Min(1f, maximumAtlasSize / Math.Max(usedW, usedH));
			m_width = Math.Min(maximumAtlasSize, NextPow2((int)Math.Ceiling(usedW * f)));
			m_height = Math.Min(maximumAtlasSize, NextPow2((int)Math.Ceiling(usedH * f)));
			var rects = new Rect[places.Count];
			for (int i = 0; i < rects.Length; i++)
			{
				Rect p = places[i];
				rects[i] = new Rect(p.x * f / m_width, p.y * f / m_height, p.width * f / m_width, p.height * f / m_height);
			}
			return rects;
		}

		public void Compress(bool highQuality) { }

		static int NextPow2(int v) { int p = 1; while (p < v) p <<= 1; return p; }
	}

	public sealed class Sprite : Object
	{
		Texture2D texture;
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		Vector2 pivot;
		float pixelsPerUnit = 100f;

		internal Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				Vector3 center = new Vector3((rect.width * 0.5f - pivot.x * rect.width) / pixelsPerUnit, (rect.height * 0.5f - pivot.y * rect.height) / pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		// pivot is normalised (0..1) within rect, as Unity's Sprite.Create takes it.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f, name = texture != null ? texture.name : "" };
		}
	}
}
