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
		/// 開いている間は戦闘の入力が止まるので, メニューのボタン (BattleUIButton) は自分で受ける:
		/// 押して離したボタンが「ヘルプ」ならヘルプのページを開き, 「戻る」なら閉じ, 「リタイア」なら閉じて降参する.
		/// </summary>
		private void Update()
		{
			if (Input.GetMouseButtonDown(0)) { BattleUIButton.Raycast(Input.mousePosition); }
			if (!Input.GetMouseButtonUp(0)) { return; }
			switch (BattleUIButton.hitButtonType)
			{
			case BattleUIButton.Type.MenuHelp:
				battleController.UiController.WebViewManager.Open("/help", null, true, null);
				break;
			case BattleUIButton.Type.MenuBack:
				Hide();
				break;
			case BattleUIButton.Type.MenuGiveup:
				Hide();
				battleController.GiveUp();
				break;
			}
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
