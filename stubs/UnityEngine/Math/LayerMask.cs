// Stand-in for UnityEngine.LayerMask (engine stand-in): Unity's built-in layers, and each other layer name the
// scripts ask for gets the next free user layer (8..31), as the project's layer settings would define it.
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (s_Names)
			{
				int i = System.Array.IndexOf(s_Names, layerName);
				if (i >= 0) return i;
				for (i = 8; i < 32; i++)
					if (s_Names[i] == "") { s_Names[i] = layerName; return i; }
				return -1;
			}
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer > 31) return "";
			lock (s_Names) return s_Names[layer];
		}
	}
}
