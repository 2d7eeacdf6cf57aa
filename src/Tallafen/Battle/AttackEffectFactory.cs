/*
 * Adds an attack-effect component to a unit's model, choosing the class by name. The unit overload
 * builds the name from the upper-cased type parameter. The skill overload tries a skill-specific
 * class first and falls back to the unit one. AttackEffectSkillBase loads its prefabs from a skill
 * folder instead of the unit-type folder.
 */
using UnityEngine;

namespace Tallafen.Battle {

  public class AttackEffectFactory {
    public static IAttackEffect Create(UnitModel unitModel) {
      string unitParam = Singleton<UnitTypeHelper>.I.TypeToParam(unitModel.unit.boneType, unitModel.unit.type);
      IAttackEffect effect = unitModel.Model.AddComponent(string.Format("AttackEffect_{0}", unitParam.ToUpper())) as IAttackEffect;
      if (effect != null) effect.Init(unitModel.unit);
      return effect;
    }
    public static IAttackEffect Create(UnitModel unitModel, CombineSkill.CombineSkillType type) {
      // Type 7 gives the name AttackEffect_S2007; when the cast yields null, the unit-type effect
      // is created instead.
      IAttackEffect effect = unitModel.Model.AddComponent(string.Format("AttackEffect_S2{0:D3}", (int)type)) as IAttackEffect;
      if (effect != null) {
        effect.Init(unitModel.unit);
      } else {
        effect = Create(unitModel);
      }
      return effect;
    }
  }

  public class AttackEffectSkillBase<T> : AttackEffectBase<T> where T : MonoBehaviour, IAttackTrigger {
    protected BattleSkill.Group m_group;
    protected int m_skillId;

    protected override T LoadAttack() {
      // m_group and m_skillId must hold their values before Init, which loads through here; group
      // 2 and skill 15 give the folder s2015.
      return Resources.Load<T>(string.Format("Effect/AttackEffect/s{0}{1:D3}/Attack", (int)m_group, m_skillId));
    }
    protected override DamageEffect LoadDamage() {
      return Resources.Load<DamageEffect>(string.Format("Effect/AttackEffect/s{0}{1:D3}/Damage", (int)m_group, m_skillId));
    }
  }
}
