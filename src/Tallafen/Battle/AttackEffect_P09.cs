/*
 * Alternates two attack triggers like the base does, but launches each one from the world position
 * of the right-hand weapon bone at height 0.7 instead of from the unit's position. The bone is
 * looked up on every attack, so the launch point matches the current animation pose.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Tallafen.Battle {
  public class AttackEffect_P09: AttackEffectBase<AttackTrigger>, IAttackEffect
  {
    private const int AttackNum = 2;

    public override void Attack(int type) {
      int index = m_CurrentAtkIndex;
      IAttackTrigger current = m_Attacks[index];
      m_CurrentAtkIndex++;
      if (GetAttackNum() <= m_CurrentAtkIndex) m_CurrentAtkIndex = 0;

      BattleObject targetObject = CurrentUnit.targetObject;  
      if (targetObject != null) {
        Transform weponTransform = transform.FindChild("Root/Spine/UpperArm_R/ForeArm_R/Hand_R/Wepon");
        Vector2 dPos = targetObject.pos - CurrentUnit.GetPos();
        Vector2 dir = dPos.normalized;
        // Only the end point keeps the base offset: half a unit past the target along the
        // attacker-to-target direction, with 2D y mapped to world z.
        Vector2 toPos = targetObject.pos + dir * 0.5f;
        current.id = targetObject.id;
        current.OnStart(new Dictionary<string, object> { { "currentPos", new Vector3(weponTransform.position.x, 0.7f, weponTransform.position.z) }, { "targetPos", new Vector3(toPos.x, 0.7f, toPos.y) } });
        return;
      }
      // Falls back to the first current battle target; with none, the trigger slot is used up and
      // nothing launches.
      var targets = CurrentUnit.currentBattleTargets;
      if (targets.Count() > 0) {
        targetObject = targets.First();
        Transform weponTransform = transform.FindChild("Root/Spine/UpperArm_R/ForeArm_R/Hand_R/Wepon");
        Vector2 dPos = targetObject.pos - CurrentUnit.GetPos();
        Vector2 dir = dPos.normalized;
        Vector2 toPos = targetObject.pos + dir * 0.5f;
        current.id = targetObject.id;
        current.OnStart(new Dictionary<string, object> { { "currentPos", new Vector3(weponTransform.position.x, 0.7f, weponTransform.position.z) }, { "targetPos", new Vector3(toPos.x, 0.7f, toPos.y) } });
        return;
      }
    }

    protected override int GetAttackNum() { return AttackNum; }
  }
}
