/*
 * Reapplies m_Offset to the material's main texture offset every frame, so changes to the
 * serialized field reach the texture. SetTexture swaps in a fresh unlit mobile-shader material
 * that carries the given texture.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	// ふもとの空
	public class FarmSky : MonoBehaviour
	{
		[SerializeField]
		private Vector2       m_Offset;

		public Vector2 Offset
		{
			set
			{
				m_Offset = value;
				renderer.material.mainTextureOffset = value;
			}
		}

		private void Update()
		{
			Offset = m_Offset;
		}

		// テクスチャを貼る
		public void SetTexture(Texture2D tex)
		{
			// Each call builds a new material.
			renderer.material = new Material( Shader.Find("Mobile/Unlit (Supports Lightmap)"));
			renderer.material.SetTexture("_MainTex", tex );
		}
	}
}
