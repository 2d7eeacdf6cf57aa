/*
 * Destroys its own GameObject when an animation event calls DestroyObject.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	// アニメーションで削除する用のコンポーネント
	public class AutoDestroy : MonoBehaviour {

		// オブジェクトの削除
		public void DestroyObject() {
			Destroy(gameObject);
		}

	}
}
