/*
 * Turns a lottery result into one combined battle unit and maps unit types to skeleton bone types.
 * Combine clones the unit prefab at the target's position under the View3D object and initializes
 * it from the target, the material units, the model parameter and the skill data. It then rescales
 * hp to the combined maximum and marks the target and every material unit as combined. LotteryUnit
 * carries everything Combine reads. UnitDamageEffect is a separate inspector-set record pairing
 * side, type and type match with a damage effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tallafen.Battle
{
	public partial class UnitCombiner : Singleton<UnitCombiner>
	{
		[SerializeField]
		private Unit m_prefabUnit;
		
		public UnitCombiner.LotteryUnit Lottery(List<Unit> units)
		{
			// Uses the first unit as the target; an empty list throws ArgumentOutOfRangeException.
			return Lottery(units[0],units);
		}
		
		public Unit Combine(UnitCombiner.LotteryUnit lotteryUnit)
		{
			Unit target = lotteryUnit.targetUnit;
			List<Unit> materialUnits = lotteryUnit.materialUnits;
			CombineUnitModelParameter parameter = lotteryUnit.parameter;
			CombineSkillData combineSkillData = lotteryUnit.combineSkillData;
			
			// クローンを生成
			Unit result = (Unit)Instantiate(m_prefabUnit, new Vector3(target.pos.x, 0.0f, target.pos.y), Quaternion.identity);
			// GameObject.Find returns null when no active object named View3D exists, so this line
			// then throws.
			result.transform.parent = GameObject.Find("View3D").transform;
			// The combined id is the target id plus 100000, e.g. 42 becomes 100042.
			result.InitAtCombine((target.id + 100000), target, materialUnits.ToList(), parameter, combineSkillData);
			result.SkillCount = target.SkillCount;
			// The new unit is returned inactive.
			result.gameObject.SetActive(false);
			result.SetThumbnailLoading(false);
			if (BattlePackTextureManager.I != null) {
				BattlePackTextureManager.I.SetTexture("t:" + result.charaImageId, result.charaImage.gameObject, true);
			}
			result.SetViewType(Unit.ViewType.Normal);
			
			// Keeps the target's hp ratio: 30 of 60 hp with a combined maximum of 200 gives 0.5
			// and 100 hp, truncated toward zero.
			float hpRate = (float)target.hp / (float)target.maxHp;
			int hp = (int)((float)lotteryUnit.combineMaxHp * hpRate);
			result.maxHp = lotteryUnit.combineMaxHp;
			result.maxHpBase = lotteryUnit.combineMaxHpBase;
			result.hp = hp;
			result.baseAttack = lotteryUnit.combineBaseAttack;
			result.noncorrectAttack = lotteryUnit.combineNoncorrectAttack;
			
			// combineに使用されたのunitの後処理
			target.Combined(true);
			foreach (Unit materialUnit in materialUnits) {
				materialUnit.Combined(false);
			}
			
			return result;
		}
		
		public UnitModelBoneType Of(Unit.Type type)
		{
			switch (type) {
			case Unit.Type.Fencer:
			case Unit.Type.Magician:
			case Unit.Type.Angel:
				return UnitModelBoneType.Human;
			case Unit.Type.Devil:
				return UnitModelBoneType.Devil;
			case Unit.Type.Dragon:
				return UnitModelBoneType.Dragon;
			}
			return UnitModelBoneType.None;
		}
		
		
		public class LotteryUnit
		{
			public int combineNum;
			public Unit targetUnit;
			public List<Unit> materialUnits;
			public CombineUnitModelParameter parameter;
			public CombineSkillData combineSkillData;
			
			/// <summary>
			/// Builds a new list on each read, with the material units first and the target last.
			/// </summary>
			public List<Unit> allUnits {
				get {
					return new List<Unit>(this.materialUnits){this.targetUnit};
				}
			}
			
			public int combineMaxHp;
			public int combineMaxHpBase;
			public int combineBaseAttack;
			public int combineNoncorrectAttack;
		}
	}
	
	[Serializable]
	public class UnitDamageEffect {
		[SerializeField]
		BattleSide m_side;
		
		[SerializeField]
		Unit.Type m_type;
		
		[SerializeField]
		Unit.TypeMatch m_typeMatch;
		
		[SerializeField]
		BattleEffect.Name m_damageEffect;
		
		public BattleSide side {
			get {
				return m_side;
			}
		}
		
		public Unit.Type type {
			get {
				return m_type;
			}
		}
		
		public Unit.TypeMatch typeMatch {
			get {
				return m_typeMatch;
			}
		}
		
		public BattleEffect.Name damageEffect {
			get {
				return m_damageEffect;
			}
		}
	}
}
