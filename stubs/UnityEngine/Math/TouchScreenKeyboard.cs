// Stand-in for UnityEngine.TouchScreenKeyboard (engine stand-in): a plain device whose user confirms the given
// text on the frame after the keyboard opens; the text the host typed (Engine.Type) replaces it.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		internal static string s_typed;
		readonly int m_OpenFrame;

		TouchScreenKeyboard(string text)
		{
			this.text = s_typed ?? text ?? "";
			s_typed = null;
			m_OpenFrame = Time.frameCount;
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert,
			string textPlaceholder) => new TouchScreenKeyboard(text);

		public string text { get; set; }
		public bool done => Time.frameCount != m_OpenFrame;
		public bool active => !done;
	}
}
