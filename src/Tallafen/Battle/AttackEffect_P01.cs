/*
 * Alternates two attack triggers and two damage effects. After each damage effect is placed and
 * played, its zuba_1 child is enabled on about one hit in five (r runs from 0 to 99 and must be
 * below 20).
 */
using UnityEngine;

namespace Tallafen.Battle {
  public class AttackEffect_P01: AttackEffectBase<AttackTrigger> {
    private const int AttackNum = 2;
    private const int DamageNum = 2;

    protected override void ShowDamage(Vector3 targetPos) {
      base.ShowDamage(targetPos);
      int r = UnityEngine.Random.Range(0, 100);
      m_CurrentDamage.transform.FindChild("zuba_1").gameObject.SetActive(r < 20);
    }

    protected override int GetAttackNum() { return AttackNum; }
    protected override int GetDamageNum() { return DamageNum; }
  }
}
