/*
 * Always plays the first pooled damage effect exactly at the hit point, leaving m_CurrentDamage
 * unset.
 */
using UnityEngine;

namespace Tallafen.Battle {
  public class AttackEffect_P04: AttackEffectBase<AttackTrigger>, IAttackEffect
  {
    protected override void ShowDamage(Vector3 targetPos) {
      m_Damages[0].transform.position = targetPos;
      m_Damages[0].Play();
    }
  }
}
