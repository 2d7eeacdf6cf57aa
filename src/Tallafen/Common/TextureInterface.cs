/*
 * Reapplies the Inspector-set tiling and offset to this renderer's material every frame, so edits
 * show at once; both properties are write-only.
 */
using UnityEngine;

namespace Tallafen.Common{
	public class TextureInterface : MonoBehaviour {
		
		[SerializeField]
		Vector2 m_tiling;

		[SerializeField]
		Vector2 m_offset;

		public Vector2 tiling {
			set{
                m_tiling = value;
                this.renderer.material.mainTextureScale = value;
			}
		}

		public Vector2 offset{
			set{
				m_offset = value;
                this.renderer.material.mainTextureOffset = value;
			}
		}

		void Update(){
			tiling = m_tiling;
			offset = m_offset;
		}
	}
}
