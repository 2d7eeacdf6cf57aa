/*
 * Holds a combine-skill menu entry's name and type sprites and the description text shown in its
 * detail popup.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// メニューの合体スキル欄. 押すと詳細のポップアップにこの内容を出す.
	/// </summary>
	public class BattleUIMenu_CombineSkill : MonoBehaviour
	{
		public SpriteRenderer CombineSkillName;
		public SpriteRenderer CombineSkillType;
		public string CombineSkillDesc = string.Empty;
	}
}
