/*
 * Applies melee hits directly. Attack takes the set target, or else the first current battle
 * target, and calls the matching Damage overload at once, with no trigger launched and no id
 * check. Each hit replays the single damage effect one unit from the attacker toward the target,
 * at ground height and turned like the unit's model, then applies the hit. Against a unit, a guard
 * cancels the hit and a type win adds the weak-hit effects.
 */
using UnityEngine;
using System.Linq;

namespace Tallafen.Battle {
  public class AttackEffect_P11: AttackEffectBase<AttackTrigger>, IAttackEffect
  {

    public override void Attack(int type) {
      BattleObject targetObject = CurrentUnit.targetObject;  
      if (targetObject != null) {
        // A target that is neither a Unit nor a BattleCrystal is ignored.
        if(targetObject is Unit) Damage((Unit)targetObject);
        else if(targetObject is BattleCrystal) Damage((BattleCrystal)targetObject);
        return;
      }
      var targets = CurrentUnit.currentBattleTargets;
      if (targets.Count() > 0) {
        targetObject = targets.First();
        if (targetObject is Unit) Damage((Unit)targetObject);
        else if (targetObject is BattleCrystal) Damage((BattleCrystal)targetObject);
        return;
      }
    }
    public void Damage(BattleCrystal targetCrystal) {
      Vector2 dPos = targetCrystal.pos - CurrentUnit.GetPos();
      Vector2 dir = dPos.normalized;
      // An attacker at (0,0) and a crystal at (3,4) give the direction (0.6,0.8), so the effect
      // sits at (0.6, 0, 0.8).
      Vector2 toPos = CurrentUnit.GetPos() + dir * 1.0f;
      m_Damages[0].transform.position = new Vector3(toPos.x, 0, toPos.y);
      m_Damages[0].transform.localRotation = CurrentUnit.model.localRotation;
      // 再度Playを使用する場合は必ずGameObjectを非表示にしなければならない
      m_Damages[0].gameObject.SetActive(false);
      m_Damages[0].gameObject.SetActive(true);
      m_Damages[0].Play();
      CurrentUnit.HitDamage(targetCrystal);
    }
    public void Damage(Unit targetUnit) {
     
      //相性差判定
      if (targetUnit.GuardDamage()) 
      {
        // A guarded hit returns before the effect plays or the hit is applied.
        CurrentUnit.ResetDamage(targetUnit);
        return;
      }
      bool isWin = Unit.TypeMatch.Win == Singleton<UnitTypeHelper>.I.Compare(CurrentUnit, targetUnit);

      Vector2 dPos = targetUnit.pos - CurrentUnit.GetPos();
      Vector2 dir = dPos.normalized;
      Vector2 toPos = CurrentUnit.GetPos() + dir * 1.0f;
      m_Damages[0].transform.position = new Vector3(toPos.x, 0, toPos.y);
      m_Damages[0].transform.localRotation = CurrentUnit.model.localRotation;
      // 再度Playを使用する場合は必ずGameObjectを非表示にしなければならない
      m_Damages[0].gameObject.SetActive(false);
      m_Damages[0].gameObject.SetActive(true);
      m_Damages[0].Play();
      CurrentUnit.HitDamage(targetUnit);

      //相性差判定(NEXTは攻撃を受けた時の左上に出す演出)
      if (isWin) {
        targetUnit.daiDamage.GetComponentsInChildren<ParticleSystem>().ToList().ForEach(ps => { ps.Play(); });
        targetUnit.weakDamage.Play();
      }
    }
  }
}
