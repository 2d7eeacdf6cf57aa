// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUISkin, GUIStyle, GUIStyleState): nothing is drawn; the engine
// runs OnGUI once a frame and keeps what each label, button and text field showed, for the host's screen. A button or
// text field that the host taps by its text is pressed in the next pass: the button returns true, the field the
// text the host typed. Styles keep their settings.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
		public TextAnchor alignment;

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			normal = new GUIStyleState { textColor = other.normal.textColor };
			fontSize = other.fontSize; alignment = other.alignment;
		}
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle label = new GUIStyle();
		public GUIStyle button = new GUIStyle { alignment = TextAnchor.MiddleCenter };
		public GUIStyle textArea = new GUIStyle();
	}

	public class GUI
	{
		public static GUISkin skin = new GUISkin();

		internal static List<string> s_drawn = new List<string>(), s_drawing = new List<string>();
		internal static string s_tapped;

		static bool Draw(string kind, string text, bool pressable)
		{
			s_drawing.Add(kind + "  \"" + text + "\"");
			if (!pressable || s_tapped != text) return false;
			s_tapped = null;
			return true;
		}

		public static void Label(Rect position, string text) { Draw("GUI label", text, false); }
		public static void Label(Rect position, string text, GUIStyle style) { Draw("GUI label", text, false); }
		public static bool Button(Rect position, string text) { return Draw("GUI button", text, true); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Draw("GUI button", text, true); }
		public static bool RepeatButton(Rect position, string text) { return false; }
		public static string TextField(Rect position, string text, GUIStyle style)
		{
			if (!Draw("GUI field", text, true)) return text;
			string typed = TouchScreenKeyboard.s_typed ?? text;
			TouchScreenKeyboard.s_typed = null;
			return typed;
		}
		public static string TextArea(Rect position, string text) { return text; }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
	}
}
