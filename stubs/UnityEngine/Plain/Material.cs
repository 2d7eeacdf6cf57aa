// Stand-in for UnityEngine.Material and Shader: plain holders of the values set on them (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, unlike Unity, which returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
		public Shader shader;

		// a material asset always has a shader (a blank one, as the art is missing)
		public Material() { shader = new Shader(); }
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader; name = source.name;
			foreach (var kv in source.m_values) m_values[kv.Key] = kv.Value;
		}

		T Get<T>(string key, T fallback) { object v; return m_values.TryGetValue(key, out v) ? (T)v : fallback; }

		public void SetColor(string propertyName, Color value) { m_values[propertyName] = value; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetFloat(string propertyName, float value) { m_values[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetVector(string propertyName, Vector4 value) { m_values[propertyName] = value; }
		public void SetTexture(string propertyName, Texture value) { m_values[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// Offset and scale are kept under their own keys here, so SetVector on "_MainTex_ST"
		/// leaves them unchanged, unlike Unity, where they are parts of that vector.
		/// </summary>
		public Vector2 mainTextureOffset { get { return Get("_MainTex_ST_Offset", Vector2.zero); } set { m_values["_MainTex_ST_Offset"] = value; } }
		public Vector2 mainTextureScale { get { return Get("_MainTex_ST_Scale", Vector2.one); } set { m_values["_MainTex_ST_Scale"] = value; } }
	}
}
