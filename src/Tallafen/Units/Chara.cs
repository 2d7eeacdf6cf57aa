/*
 * Builds a Chara from a JSON stream by reading its scalar fields by key in one chained call. If a
 * nested "skill" object is present, it is handed to Skill.CreateByJson.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	public class Chara
	{
		// キャラID
		public int id;
		// キャラ名
		public string nm;
		// キャラの説明文
		public string desc;
		// レア度
		public int r;
		// キャラのタイプ
		public int type;
		// プロパティ
		public int prop;
		// レベル
		public int ml;
		// 進化段階
		public int me;
		// 攻撃段階
		public int ma;
		// 放置ポイント？
		public int p;
		// アビリティ
		public Skill skill;
		public int spd;

		public static Chara CreateByJson(JSONInStream stream)
		{
			Chara chara = new Chara();
			stream.Content ("id", out chara.id)
			.Content ("nm", out chara.nm)
			.Content ("desc", out chara.desc)
			.Content ("r", out chara.r)
			.Content ("type", out chara.type)
			.Content ("prop", out chara.prop)
			.Content ("ml", out chara.ml)
			.Content ("me", out chara.me)
			.Content ("ma", out chara.ma)
			.Content ("p", out chara.p)
			.Content ("spd", out chara.spd);
			// When the "skill" key is absent, skill stays null. Otherwise Start opens the nested
			// object, and End is called once Skill has read it, pairing the two.
			if (stream.Has ("skill"))
			{
				chara.skill = Skill.CreateByJson(stream.Start("skill"));
				stream.End();
			}

			return chara;
		}
	}
}
