/*
 * Holds one battle's setup as read from the server's JSON stream. SetJsonData reads the scalar
 * fields first, then the optional field and item blocks, then each list, and appends the entries
 * in stream order. Unit entries are turned into UnitFolder records by ParseUnit, which derives
 * direction, bone type and defaults. The crystal records feed BattleCrystal: CrystalData is
 * placement, and CrystalBaseData is the per-side behaviour looked up by side.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle
{
	/// <summary>
	/// バトルデータ. サーバーの userBattleCurrent (LevelEditor.Level.SerializeImpl の形) を読む.
	/// </summary>
	[System.Serializable]
	public class BattleData
	{
		/// <summary>水晶 (crystals) の配置データ.</summary>
		[System.Serializable]
		public class CrystalData
		{
			public int id;
			public int side;
			public int hp;
			public int maxHp;
		}

		/// <summary>陣営ごとの水晶の基本値 (crystalBases).</summary>
		[System.Serializable]
		public class CrystalBaseData
		{
			public int side;
			public int level;
			public int hp;
			public int maxHp;
			public float r;
			public float rInt;
			public float rRange;
			public float atk;
			public float atkInt;
			public float atkRange;
		}

		public string key;
		public int mmId;
		public int mapId;
		public int bgmId;
		public int stageId;
		public Grade grade = Grade.Beginner;
		public int gold;
		public int winType;
		public string winText;
		public string title;
		public string subTitle;
		public int resultType;
		/// <summary>残り時間の上限 (秒). コンティニューで経過分だけ足される.</summary>
		public int timeLimit;
		/// <summary>JSON の制限時間 (秒).</summary>
		public int timeLimitBase;
		public int canContinue;
		public int hostLeaderCIId;
		public int clientLeaderCIId;
		public int mainBossEnemyId;
		public BattleSide ownSide = BattleSide.Own;

		public FieldData fieldData = new FieldData();
		public List<CrystalData> crystalDatas = new List<CrystalData>();
		public List<CrystalBaseData> crystalBaseDatas = new List<CrystalBaseData>();
		public List<ItemData> itemDatas = new List<ItemData>();
		public List<UnitFolder> unitFolders = new List<UnitFolder>();
		public List<BossData> bossDatas = new List<BossData>();
		public List<EnemyAppearanceData> enemyAppearances = new List<EnemyAppearanceData>();
		public List<WaveEnemyAppearanceData> waveEnemyAppearances = new List<WaveEnemyAppearanceData>();
		public List<EnemySetData> enemySetDatas = new List<EnemySetData>();
		public List<EnemyData> enemyDatas = new List<EnemyData>();
		public List<EnemyBaseParamRatioData> enemyBaseParamRatioDatas = new List<EnemyBaseParamRatioData>();
		public List<BattleSkill> skillDatas = new List<BattleSkill>();

		/// <summary>
		/// メインのボス. 無い時は空のデータ.
		/// </summary>
		public BossData mainBossData
		{
			// Never returns null, so callers can read fields without checking.
			get { return GetBossData(mainBossEnemyId) ?? new BossData(); }
		}

		public BossData GetBossData(int eId)
		{
			// The first boss with a matching eId wins; later duplicates are ignored.
			return bossDatas.FirstOrDefault(b => b.eId == eId);
		}

		/// <summary>
		/// userBattleCurrent を読む. 呼び出し側で Start("userBattleCurrent") してあること.
		/// </summary>
		public void SetJsonData(JSONInStream s)
		{
			// Temporaries for values that must be converted before being stored.
			int g, side;
			float tl;
			s.Content("key", out key)
			 .Content("mmId", out mmId)
			 .Content("mapId", out mapId)
			 .Content("bgmId", out bgmId)
			 .Content("stageId", out stageId)
			 .Content("level", out g)
			 .Content("gold", out gold)
			 .Content("wType", out winType)
			 .Content("wTxt", out winText)
			 .Content("title", out title)
			 .Content("subTitle", out subTitle)
			 .Content("rType", out resultType)
			 .Content("tl", out tl)
			 .Content("canCon", out canContinue)
			 .Content("hostLeaderCIId", out hostLeaderCIId)
			 .Content("clientLeaderCIId", out clientLeaderCIId)
			 .Content("mainBossEnemyId", out mainBossEnemyId)
			 .Content("ownSide", out side);
			// 0 or below falls back to Beginner; any other number is cast without a check.
			grade = g > 0 ? (Grade)g : Grade.Beginner;
			ownSide = side > 0 ? (BattleSide)side : BattleSide.Own;
			// The fractional part is dropped (90.7 becomes 90), and both limits start equal.
			timeLimitBase = timeLimit = Mathf.FloorToInt(tl);

			// Every Start is paired with End so the stream returns to the enclosing object.
			if (s.Has("field"))
			{
				s.Start("field");
				fieldData.SetData(s);
				s.End();
			}
			// A single item object and the items list both go into itemDatas, the single one
			// first.
			if (s.Has("item"))
			{
				s.Start("item");
				itemDatas.Add(new ItemData(s));
				s.End();
			}
			s.List("items", (i, e) => itemDatas.Add(new ItemData(e)));
			s.List("crystals", (i, e) => {
				var c = new CrystalData();
				// Placement uses the key mHp, while crystalBases below uses maxHp.
				e.Content("id", out c.id).Content("side", out c.side).Content("hp", out c.hp).Content("mHp", out c.maxHp);
				crystalDatas.Add(c);
			});
			s.List("crystalBases", (i, e) => {
				var c = new CrystalBaseData();
				e.Content("side", out c.side).Content("level", out c.level).Content("hp", out c.hp).Content("maxHp", out c.maxHp)
				 .Content("r", out c.r).Content("rInt", out c.rInt).Content("rRange", out c.rRange)
				 .Content("atk", out c.atk).Content("atkInt", out c.atkInt).Content("atkRange", out c.atkRange);
				crystalBaseDatas.Add(c);
			});
			// The list index becomes the unit's number.
			s.List("units", (i, e) => unitFolders.Add(ParseUnit(i, e)));
			s.List("bossData", (i, e) => {
				var b = new BossData();
				b.SetJsonData(e);
				bossDatas.Add(b);
			});
			s.List("enemyAppearances", (i, e) => {
				var a = new EnemyAppearanceData();
				a.SetJsonData(e);
				enemyAppearances.Add(a);
			});
			s.List("waveEnemyAppearances", (i, e) => {
				var a = new WaveEnemyAppearanceData();
				a.SetJsonData(e);
				waveEnemyAppearances.Add(a);
			});
			s.List("enemySets", (i, e) => {
				var a = new EnemySetData();
				a.SetJsonData(e);
				enemySetDatas.Add(a);
			});
			s.List("enemies", (i, e) => {
				var a = new EnemyData();
				a.SetJsonData(e);
				enemyDatas.Add(a);
			});
			s.List("enemyBaseParamRatios", (i, e) => {
				var a = new EnemyBaseParamRatioData();
				a.SetJsonData(e);
				enemyBaseParamRatioDatas.Add(a);
			});
			s.List("skills", (i, e) => skillDatas.Add(BattleSkill.ParseJson(e)));
		}

		/// <summary>
		/// units の1件 (LevelEditor.Unit.SerializeImpl の形) をユニットの生成情報にする.
		/// </summary>
		private static UnitFolder ParseUnit(int index, JSONInStream e)
		{
			var f = new UnitFolder();
			int hp, atk, t, friend, boss, voice, userId;
			float x, y;
			string name;
			e.Content("side", out f.side)
			 .Content("x", out x).Content("y", out y)
			 .Content("hp", out hp).Content("atk", out atk).Content("spd", out f.speed)
			 .Content("t", out t).Content("tLv", out f.typeLevel)
			 .Content("huId", out f.huId).Content("isFriend", out friend)
			 .Content("startNum", out f.startNum).Content("bossStartNum", out f.bossStartNum)
			 .Content("cId", out f.charaId).Content("cLv", out f.charaLevel)
			 .Content("CI", out f.charaImageId).Content("CR", out f.charaRarity).Content("CT", out f.charaType)
			 .Content("cNm", out name).Content("cV", out voice)
			 .Content("eId", out f.eId).Content("boss", out boss)
			 .Content("combineId", out f.combineId)
			 .Content("ucId", out f.userCharaId)
			 .Content("uId", out userId);
			f.number = index;
			f.pos = new Vector2(x, y);
			// Enemy units face -y and all other sides face +y.
			f.direction = f.side == (int)BattleSide.Enemy ? -Vector2.up : Vector2.up;
			f.hp = hp;
			f.baseHp = hp;
			f.attack = atk;
			f.baseAttack = atk;
			f.type = Unit.IntToType(t);
			// Devil and Dragon get their own bone types; every other type uses Human.
			f.boneType = f.type == Unit.Type.Devil ? UnitModelBoneType.Devil : f.type == Unit.Type.Dragon ? UnitModelBoneType.Dragon : UnitModelBoneType.Human;
			f.isFriend = friend;
			// Any nonzero value counts as a boss.
			f.boss = boss != 0;
			f.name = name;
			// The int is cast straight to VoiceType; 0 is None, which BattleVoice treats as
			// silent.
			f.voiceType = (BattleVoice.VoiceType)voice;
			f.userId = userId;
			// Null becomes empty so later string use can skip a null check.
			f.combineId = f.combineId ?? string.Empty;
			// A speed of 0 or less becomes 1.
			if (f.speed <= 0)
			{
				f.speed = 1;
			}
			// Without sk the skill keeps its default value.
			if (e.Has("sk"))
			{
				e.Start("sk");
				f.skill = BattleSkill.ParseJson(e);
				e.End();
			}
			if (e.Has("csk"))
			{
				e.Start("csk");
				// The combine skill data exists only when csk is present; BattleUIMenu relies on
				// this null check to list skills.
				f.combineSkillData = new CombineSkillData();
				f.combineSkillData.SetJsonData(e);
				e.End();
			}
			return f;
		}
	}
}
