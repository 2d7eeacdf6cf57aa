// Stand-in for UnityEngine.TextMesh and Light: they keep the values set on them; nothing is drawn or lit.
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		string m_text = "";
		public string text { get { return m_text; } set { m_text = value ?? ""; } }
		public int fontSize;
		public float characterSize = 1f;
		public Color color = Color.white;
	}

	public sealed class Light : Behaviour
	{
		public Color color = Color.white;
	}
}
