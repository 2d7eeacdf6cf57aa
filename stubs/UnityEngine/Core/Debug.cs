// Engine stand-in for UnityEngine.Debug: log lines to standard output / error.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Prints log lines to the console, with errors, exceptions and failed asserts on standard
	/// error; DrawLine draws nothing, and isDebugBuild is always true, unlike Unity, where it
	/// depends on the build.
	/// </summary>
	public static class Debug
	{
		public static bool isDebugBuild => true;
		static readonly object s_lock = new object();

		static void Write(bool error, string prefix, object message)
		{
			lock (s_lock)
			{
				string text = prefix + (message == null ? "Null" : message.ToString());
				if (error) Console.Error.WriteLine(text); else Console.Out.WriteLine(text);
			}
		}

		public static void Log(object message) => Write(false, "", message);
		public static void Log(object message, Object context) => Write(false, "", message);
		public static void LogWarning(object message) => Write(false, "Warning: ", message);
		public static void LogWarning(object message, Object context) => Write(false, "Warning: ", message);
		public static void LogError(object message) => Write(true, "Error: ", message);
		public static void LogError(object message, Object context) => Write(true, "Error: ", message);
		public static void LogException(Exception exception) => Write(true, "Exception: ", exception);
		public static void LogException(Exception exception, Object context) => Write(true, "Exception: ", exception);

		public static void Assert(bool condition) { if (!condition) Write(true, "Assertion failed", ""); }
		public static void Assert(bool condition, object message) { if (!condition) Write(true, "Assertion failed: ", message); }
		public static void Assert(bool condition, string message) { if (!condition) Write(true, "Assertion failed: ", message); }

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}
}
