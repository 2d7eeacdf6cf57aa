/*
 * Builds the result of merging units into a target: which unit supplies each model part, the
 * combine skill, and the summed stats.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tallafen.Battle
{
	public partial class UnitCombiner : Singleton<UnitCombiner>
	{
		/// <summary>
		/// Fixed part order; part i is taken from unit i modulo the unit count.
		/// </summary>
		private static readonly UnitModelParts[] s_parts = {
			UnitModelParts.Head, UnitModelParts.Body, UnitModelParts.RightArm, UnitModelParts.LeftArm, UnitModelParts.Foot,
		};

		/// <summary>
		/// target を土台に units を合体させる組み合わせを決める. 頭は土台, 残りのパーツは素材から順に取る.
		/// 合体後の HP と攻撃力は全員の和, スキルは土台の合体スキル.
		/// </summary>
		public UnitCombiner.LotteryUnit Lottery(Unit target, List<Unit> units)
		{
			var all = new List<Unit> { target };
			// Entries equal to target are dropped so the base is never counted twice; other
			// duplicates in units are kept.
			all.AddRange(units.Where(u => u != target));
			var lottery = new LotteryUnit();
			lottery.combineNum = all.Count;
			lottery.targetUnit = target;
			lottery.materialUnits = all.Skip(1).ToList();
			lottery.combineSkillData = target.combineSkillData;
			// With three units (target, A, B) the parts go Head target, Body A, RightArm B,
			// LeftArm target, Foot A; a lone target supplies all five.
			lottery.parameter = new CombineUnitModelParameter {
				side = target.battleSide,
				level = target.level,
				baseType = target.type,
				bone = Of(target.type),
				type = target.combineSkillData != null ? target.combineSkillData.CombineSkillType : default(CombineSkill.CombineSkillType),
				combineNum = all.Count,
				unitModelPartsInfos = s_parts.Select((p, i) => new UnitModelPartsInfo {
					parts = p,
					type = all[i % all.Count].type,
					level = all[i % all.Count].level,
				}).ToArray(),
			};
			// Each unit's value is cast to int before summing.
			lottery.combineMaxHp = all.Sum(u => (int)u.maxHp);
			lottery.combineMaxHpBase = all.Sum(u => (int)u.maxHpBase);
			lottery.combineBaseAttack = all.Sum(u => (int)u.baseAttack);
			lottery.combineNoncorrectAttack = all.Sum(u => (int)u.noncorrectAttack);
			return lottery;
		}
	}
}
