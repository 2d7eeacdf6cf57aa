/*
 * Single enemy-count icon whose mask overlay its owner toggles through SetMask.
 */
namespace Tallafen.Battle
{
	using UnityEngine;
	
	public class BattleUIEnemyCount : MonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer m_countIcon;
		[SerializeField]
		private SpriteRenderer m_maskIcon;

		public void SetMask(bool visible)
		{
			m_maskIcon.gameObject.SetActive(visible);
		}
	}
}
