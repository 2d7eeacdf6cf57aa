/*
 * Always plays the first pooled damage effect at the exact hit point, without the camera offset.
 */
using UnityEngine;

namespace Tallafen.Battle {
  public class AttackEffect_P06 : AttackEffectBase<AttackTrigger>, IAttackEffect {
    protected override void ShowDamage(Vector3 targetPos) {
      m_Damages[0].transform.position = targetPos;
      m_Damages[0].Play();
    }
  }
}
