/*
 * Builds a player-owned character instance from a JSON stream. It reads its per-instance stats by
 * key and, when present, a nested "chara" object. That object goes to Chara.CreateByJson, which in
 * turn reads any nested skill. The result is a three-level chain: UserChara, then Chara, then
 * Skill.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	/// <summary>
	/// ユーザの保有するキャラクター情報
	/// 配列になっているキャラクターとは異なる
	/// </summary>
	public class UserChara
	{
		// 個体ID
		public int id;
		// キャラID
		public int cId;

		// レベル
		public int lv;
		// 表示状態
		public int st;
		// 進化段階
		public int evo;
		// 最大レベル
		public int maxLv;
		// レベル上げに必要な経験値
		public int exp;
		// HP
		public int hp;
		// 攻撃力
		public int atk;
		// キャラ情報
		public Chara chara;
		public int ts;
		// 編成で押したキャラのロック情報
		public int lockFlag;
		// スキルレベル
		public int sLv;
		// スキル経験値
		public int sExp;
		// スキル補正値
		public int nsExpc;

		public static UserChara CreateByJson (JSONInStream stream)
		{
			UserChara userChara = new UserChara ();
			// The JSON key "lock" fills lockFlag. Every other key here matches its field name.
			stream.Content ("id", out userChara.id)
			.Content ("cId", out userChara.cId)
			.Content ("st", out userChara.st)
			.Content ("lv", out userChara.lv)
			.Content ("evo", out userChara.evo)
			.Content ("maxLv", out userChara.maxLv)
			.Content ("exp", out userChara.exp)
			.Content ("hp", out userChara.hp)
			.Content ("atk", out userChara.atk)
			.Content ("ts", out userChara.ts)
			.Content ("lock", out userChara.lockFlag)
			.Content ("sLv", out userChara.sLv)
			.Content ("sExp", out userChara.sExp)
			.Content ("nsExpc", out userChara.nsExpc);

			// When "chara" is absent, chara stays null. Start opens the nested object, and End
			// follows once Chara has read it.
			if (stream.Has ("chara"))
			{
				userChara.chara = Chara.CreateByJson (stream.Start ("chara"));
				stream.End ();
			}
			return userChara;
		}
	}
}
