/*
 * Alternates two attack triggers. After the base places and plays the damage effect, the zasyu
 * object under its first child is turned on for about one hit in five.
 */
using UnityEngine;

namespace Tallafen.Battle {
  public class AttackEffect_P03: AttackEffectBase<AttackTrigger>, IAttackEffect
  {
    private const int AttackNum = 2;

    protected override void ShowDamage(Vector3 targetPos) {
      base.ShowDamage(targetPos);
      int r = UnityEngine.Random.Range(0, 100);
      m_CurrentDamage.transform.GetChild(0).FindChild("zasyu").gameObject.SetActive(r < 20);
    }
    
    protected override int GetAttackNum() { return AttackNum; }
  }
}
