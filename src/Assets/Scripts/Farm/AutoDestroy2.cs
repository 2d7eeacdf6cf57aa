/*
 * Lets an animation event destroy an inspector-assigned GameObject rather than its own.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	// アニメーションで削除する用のコンポーネント
	public class AutoDestroy2 : MonoBehaviour
	{

		// 削除オブジェクト
		[SerializeField]
		private GameObject						m_DestroyObject;

		
		// オブジェクトの削除
		public void DestroyObject() {
			Destroy(m_DestroyObject);
		}
	}
}
