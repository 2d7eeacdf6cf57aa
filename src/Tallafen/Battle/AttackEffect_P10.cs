/*
 * Alternates two attack triggers. Each one is launched from the right-hand weapon bone's world x
 * and z toward a point half a unit past the target, with both points at height 0 instead of the
 * base's 0.7.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Tallafen.Battle {
  public class AttackEffect_P10: AttackEffectBase<AttackTrigger>, IAttackEffect
  {
    private const int AttackNum = 2;

    public override void Attack(int type) {
      int index = m_CurrentAtkIndex;
      IAttackTrigger current = m_Attacks[index];
      m_CurrentAtkIndex++;
      // With two triggers the index runs 0, 1, 0. It advances before the target check, so an
      // attack with no target still uses up a slot.
      if (GetAttackNum() <= m_CurrentAtkIndex) m_CurrentAtkIndex = 0;

      BattleObject targetObject = CurrentUnit.targetObject;  
      if (targetObject != null) {
        //攻撃開始は腕のとこから
        Transform weponTransform = this.transform.FindChild("Root/Spine/UpperArm_R/ForeArm_R/Hand_R/Wepon");

        //targetObject.posの大きさはunitの大きさと同じにしたいので。0.5を足す
        Vector2 dPos = targetObject.pos - CurrentUnit.GetPos();
        Vector2 dir = dPos.normalized;
        Vector2 toPos = targetObject.pos + dir * 0.5f;
        current.id = targetObject.id;
        // The weapon's world y is dropped and replaced by 0, so the trigger travels level along
        // the ground plane.
        current.OnStart(new Dictionary<string, object> { { "currentPos", new Vector3(weponTransform.position.x, 0, weponTransform.position.z) }, { "targetPos", new Vector3(toPos.x, 0, toPos.y) } });
        return;
      }
      var targets = CurrentUnit.currentBattleTargets;
      // Without a set target, the first current battle target is used.
      if (targets.Count() > 0) {
        targetObject = targets.First();
        Transform weponTransform = this.transform.FindChild("Root/Spine/UpperArm_R/ForeArm_R/Hand_R/Wepon");
        //targetObject.posの大きさはunitの大きさと同じにしたいので。0.5を足す
        Vector2 dPos = targetObject.pos - CurrentUnit.GetPos();
        Vector2 dir = dPos.normalized;
        Vector2 toPos = targetObject.pos + dir * 0.5f;
        current.id = targetObject.id;
        current.OnStart(new Dictionary<string, object> { { "currentPos", new Vector3(weponTransform.position.x, 0, weponTransform.position.z) }, { "targetPos", new Vector3(toPos.x, 0, toPos.y) } });
        return;
      }
    }

    protected override int GetAttackNum() { return AttackNum; }
  }
}
