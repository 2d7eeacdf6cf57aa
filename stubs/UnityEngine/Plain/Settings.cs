// Stand-in for UnityEngine.ScriptableObject, LightmapSettings/LightmapData and Gizmos: plain holders of what is set
// on them (Gizmos draw nothing outside the editor).
namespace UnityEngine
{
	public class ScriptableObject : Object { }

	public sealed class LightmapData
	{
		public Texture2D lightmapFar;
	}

	public sealed class LightmapSettings
	{
		public static LightmapData[] lightmaps = new LightmapData[0];
	}

	public sealed class Gizmos
	{
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
