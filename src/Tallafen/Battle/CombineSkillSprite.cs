/*
 * Singleton lookup of combine-skill name and type sprites from two inspector-set lists indexed by
 * skill ID.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Battle
{
	/// <summary>
	/// 合体スキルの名前と種類の画像. スキル ID 順に並ぶ.
	/// </summary>
	public class CombineSkillSprite : Singleton<CombineSkillSprite>
	{
		[SerializeField]
		private List<Sprite> m_SkillNames = new List<Sprite>();
		[SerializeField]
		private List<Sprite> m_SkillTypes = new List<Sprite>();

		public Sprite GetSkillName(int combineSkillId)
		{
			return Get(m_SkillNames, combineSkillId);
		}

		public Sprite GetSkillType(int combineSkillId)
		{
			return Get(m_SkillTypes, combineSkillId);
		}

		/// <summary>
		/// Returns null for an ID of zero or less or past the list end; for example ID 3 maps to
		/// element 2, and ID 0 gives null.
		/// </summary>
		private static Sprite Get(List<Sprite> list, int id)
		{
			// ID は 1 から.
			return 0 < id && id <= list.Count ? list[id - 1] : null;
		}
	}
}
