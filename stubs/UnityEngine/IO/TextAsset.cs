// Engine stand-in (UnityEngine): TextAsset, the text/bytes of a data file or of a bundle entry.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_bytes;
		string m_text;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_text = text ?? ""; }
		internal TextAsset(string name, byte[] bytes) { this.name = name; m_bytes = bytes; }
		internal TextAsset(string name, string text) : this(text) { this.name = name; }

		public string text => m_text ?? (m_text = Decode(m_bytes));
		public byte[] bytes => m_bytes ?? (m_bytes = Encoding.UTF8.GetBytes(m_text));
		public override string ToString() => text;

		static string Decode(byte[] b)
		{
			int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(b, skip, b.Length - skip);
		}
	}
}
