/*
 * Runs the pause menu. Show opens it and fills the combine-skill slots from the own side's units,
 * touching a slot opens its popup, Update handles the menu buttons directly, and Hide sets the
 * controller back to InBattle and resumes unit motion.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle
{
	/// <summary>
	/// 戦闘中のメニュー. 開くと戦闘は止まり, 閉じると戻る.
	/// </summary>
	public class BattleUIMenu : BattleUI
	{
		[SerializeField]
		private List<BattleUIMenu_CombineSkill> m_CombineSkills = new List<BattleUIMenu_CombineSkill>();
		[SerializeField]
		private BattleUIMenu_CombineSkillPopup m_CombineSkillPopup;

		/// <summary>
		/// 開く. 合体スキル欄には自軍のユニットが持つ合体スキルを1つずつ出し, 余った欄は隠す.
		/// </summary>
		public void Show(BattleData battleData)
		{
			gameObject.SetActive(true);
			m_CombineSkillPopup.Init();
			// Takes the first entry for each CombineSkillId, so two units with the same skill
			// share one slot.
			var skills = battleData.unitFolders
				.Where(f => f.side == (int)battleData.ownSide && f.combineSkillData != null)
				.Select(f => f.combineSkillData)
				.GroupBy(c => c.CombineSkillId)
				.Select(g => g.First())
				.ToList();
			// Slots beyond the number of skills are hidden, and skills beyond the number of slots
			// are not shown.
			for (int i = 0; i < m_CombineSkills.Count; i++)
			{
				m_CombineSkills[i].gameObject.SetActive(i < skills.Count);
				if (i >= skills.Count) { continue; }
				m_CombineSkills[i].CombineSkillName.sprite = CombineSkillSprite.I.GetSkillName(skills[i].CombineSkillId);
				m_CombineSkills[i].CombineSkillType.sprite = CombineSkillSprite.I.GetSkillType(skills[i].CombineSkillId);
				m_CombineSkills[i].CombineSkillDesc = skills[i].CombineSkillDesc;
			}
		}

		/// <summary>
		/// 合体スキル欄を押すと, その詳細のポップアップを出す.
		/// </summary>
		public void OnTouchCombineSkill(Tallafen.Common.EventHandler handler)
		{
			m_CombineSkillPopup.Show(handler.GetComponent<BattleUIMenu_CombineSkill>());
		}

		/// <summary>
		/// 開いている間は戦闘の入力が止まるので, メニューのボタン (BattleUIButton) は自分で受ける:
		/// 押して離したボタンが「ヘルプ」ならヘルプのページを開き, 「戻る」なら閉じ, 「リタイア」なら閉じて降参する.
		/// </summary>
		private void Update()
		{
			// The hit button is found on press and acted on at release, so it is the button that
			// was pressed.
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
				// Hide runs first, so GiveUp starts with the menu closed and the state set to
				// InBattle.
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
