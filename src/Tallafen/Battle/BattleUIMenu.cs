using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Battle
{
	/// <summary>
	/// 戦闘中のメニュー. 開くと戦闘は止まり, 閉じると戻る.
	/// </summary>
	public class BattleUIMenu : BattleUI
	{
		[SerializeField]
		private List<BattleUIMenu_CombineSkill> m_CombineSkills = new List<BattleUIMenu_CombineSkill>();

		public void Show(BattleData battleData)
		{
			gameObject.SetActive(true);
		}

		/// <summary>
		/// 閉じて戦闘に戻る.
		/// </summary>
		public void Hide()
		{
			gameObject.SetActive(false);
			battleController.state = BattleController.State.InBattle;
			battleController.ResumeUnitMotion();
		}
	}
}
