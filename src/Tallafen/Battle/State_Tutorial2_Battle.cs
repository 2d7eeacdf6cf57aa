/*
 * Tutorial 2 battle state that shows the multi-select image on entry, hides it when a field long
 * tap is seen, and ends the tutorial a single time on victory.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// チュートリアル2 戦闘中. 複数選択の見本を出し, 長押しで選んだら消す. 勝ったらチュートリアル完了.
	/// </summary>
	public class State_Tutorial2_Battle : State<Tutorial2>
	{
		/// <summary>
		/// Guards against calling EndTutorialBattle on every Update after the win.
		/// </summary>
		private bool m_isEnd;

		public override void OnEnter()
		{
			if (Owner.m_MultipleMoveImage != null)
			{
				Owner.m_MultipleMoveImage.SetActive(true);
			}
		}

		public override void OnExit()
		{
			if (Owner.m_MultipleMoveImage != null)
			{
				Owner.m_MultipleMoveImage.SetActive(false);
			}
		}

		public void Update()
		{
			var bc = Owner.BattleController;
			if (bc.tapType == BattleController.TapType.FieldLongTap && Owner.m_MultipleMoveImage != null)
			{
				Owner.m_MultipleMoveImage.SetActive(false);
			}
			if (bc.m_isWin && !m_isEnd)
			{
				m_isEnd = true;
				Owner.TutorialController.EndTutorialBattle();
			}
		}
	}
}
