/*
 * Applies one of two inspector-set materials by battle side: Own and Partner get m_partsMaterial1,
 * Enemy gets m_partsMaterial11, and any other side leaves the renderer unchanged. The material
 * goes to the first child SkinnedMeshRenderer or, failing that, the first MeshRenderer.
 */
using UnityEngine;

namespace Tallafen.Battle {
	public class UnitModelPartsMaterial : MonoBehaviour {
		[SerializeField]
		public Material m_partsMaterial1;		// 味方マテリアル
		
		[SerializeField]
		public Material m_partsMaterial11;		// 敵のマテリアル
		
		/// <summary>
		/// 初期化。
		/// </summary>
		public void Init(BattleSide side) {
			Material mat = null;
			switch (side) {
			case BattleSide.Own:
				mat = m_partsMaterial1;
				break;
			case BattleSide.Partner:
				mat = m_partsMaterial1;
				break;
			case BattleSide.Enemy:
				mat = m_partsMaterial11;
				break;
			default:
				return;
			}
			mat.mainTexture = mat.GetTexture("_MainTex");
			
			SkinnedMeshRenderer skinnedRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
			if (skinnedRenderer != null) {
				skinnedRenderer.renderer.material = mat;
			} else {
				MeshRenderer meshRenderer = GetComponentInChildren<MeshRenderer>();
				if (meshRenderer != null) {
					meshRenderer.renderer.material = mat;
				}
			}
		}
	}
}
