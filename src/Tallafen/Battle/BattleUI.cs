using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// 戦闘画面の UI の基底. BattleController が状態に応じて HandleMouseButton を呼ぶ.
	/// </summary>
	public class BattleUI : MonoBehaviour
	{
		protected BattleController battleController
		{
			get { return Singleton<BattleController>.I; }
		}

		public virtual void HandleMouseButton()
		{
		}
	}
}
