/*
 * Reads a skill's name, c and description by key from a JSON stream in one chained call.
 * Chara.CreateByJson calls it on its nested "skill" object.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	/// <summary>
	/// スキル情報
	/// </summary>
	public class Skill
	{
		// スキル名
		public string nm;
		// 発動条件
		public int c;
		// 説明文
		public string desc;

		public static Skill CreateByJson(JSONInStream stream)
		{
			Skill skill = new Skill();
			stream.Content ("nm", out skill.nm)
			.Content ("c", out skill.c)
			.Content ("desc", out skill.desc);

			return skill;
		}
	}
}
