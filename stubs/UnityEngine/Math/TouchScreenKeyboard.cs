// Stand-in for UnityEngine.TouchScreenKeyboard (engine stand-in): a plain device whose user confirms the given
// text on the frame after the keyboard opens.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		readonly int m_OpenFrame;

		TouchScreenKeyboard(string text) { this.text = text ?? ""; m_OpenFrame = Time.frameCount; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert,
			string textPlaceholder) => new TouchScreenKeyboard(text);

		public string text { get; set; }
		public bool done => Time.frameCount != m_OpenFrame;
		public bool active => !done;
	}
}
