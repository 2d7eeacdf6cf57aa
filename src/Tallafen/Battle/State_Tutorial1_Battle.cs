/*
 * Tutorial 1 battle state that shows the move example on entry, hides it once a unit swipe is
 * seen, and ends the tutorial a single time on victory.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// チュートリアル1 戦闘中. 移動の見本を出し, ユニットを動かしたら消す. 勝ったらチュートリアル完了.
	/// </summary>
	public class State_Tutorial1_Battle : State<Tutorial1>
	{
		/// <summary>
		/// Keeps EndTutorialBattle to one call, since m_isWin stays true on every later Update.
		/// </summary>
		private bool m_isEnd;

		public override void OnEnter()
		{
			if (Owner.m_MoveExampleEffect != null)
			{
				Owner.m_MoveExampleEffect.gameObject.SetActive(true);
			}
		}

		public override void OnExit()
		{
			if (Owner.m_MoveExampleEffect != null)
			{
				Owner.m_MoveExampleEffect.gameObject.SetActive(false);
			}
			if (Owner.m_AttackArrow != null)
			{
				Owner.m_AttackArrow.SetActive(false);
			}
		}

		public void Update()
		{
			var bc = Owner.BattleController;
			if (bc.tapType == BattleController.TapType.UnitSwipe && Owner.m_MoveExampleEffect != null)
			{
				// Once hidden, nothing here shows it again until the next OnEnter.
				Owner.m_MoveExampleEffect.gameObject.SetActive(false);
			}
			if (bc.m_isWin && !m_isEnd)
			{
				m_isEnd = true;
				Owner.TutorialController.EndTutorialBattle();
			}
		}
	}
}
