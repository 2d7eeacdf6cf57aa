// Engine stand-in for UnityEngine.Input: reports the touches the host types (Engine.Press / Engine.Release).
namespace UnityEngine
{
	/// <summary>
	/// Reports at most one simulated finger as mouse button 0, set up in BeginFrame from what
	/// Engine queued; unlike Unity's live input, touchCount, axes, buttons and keys always read as
	/// none.
	/// </summary>
	public static class Input
	{
		internal static GameObject s_pendingPress, s_target;
		internal static bool s_pendingRelease, s_pressed;
		// a drag (Engine.Move): how far the finger has moved from the screen centre
		internal static Vector3 s_moved;
		static int s_downFrame = -1, s_upFrame = -1;

		internal static void BeginFrame()
		{
			int frame = Time.frameCount;
			if (!s_pressed && s_upFrame < frame) s_target = null;
			if (s_pendingPress != null)
			{
				s_target = s_pendingPress;
				s_pendingPress = null;
				s_pressed = true;
				s_downFrame = frame;
				s_moved = Vector3.zero;
				if (s_target.isPlaceholder) s_target.GetComponent<Collider>();
			}
			else if (s_pendingRelease)
			{
				s_pendingRelease = false;
				if (s_pressed) { s_pressed = false; s_upFrame = frame; }
			}
		}

		internal static void Reset()
		{
			s_pendingPress = s_target = null;
			s_pendingRelease = s_pressed = false;
			s_moved = Vector3.zero;
			s_downFrame = s_upFrame = -1;
		}

		// the object under the finger: from the press until the end of the release frame
		internal static GameObject RaycastTarget => Object.IsAlive(s_target) && s_target.activeInHierarchy ? s_target : null;

		public static bool GetMouseButtonDown(int button) => button == 0 && s_downFrame == Time.frameCount;
		public static bool GetMouseButton(int button) => button == 0 && s_pressed;
		public static bool GetMouseButtonUp(int button) => button == 0 && s_upFrame == Time.frameCount;
		public static Vector3 mousePosition => new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f) + s_moved;
		public static int touchCount => 0;
		public static Touch GetTouch(int index) => default;
		public static float GetAxis(string axisName) => 0f;
		public static bool GetButton(string buttonName) => false;
		public static bool GetKeyDown(KeyCode key) => false;
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }
}
