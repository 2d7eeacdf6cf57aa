/*
 * Alternates two attack triggers and uses a single damage effect, which it places exactly at the
 * hit point rather than pulling it toward the camera as the base does.
 */
using UnityEngine;

namespace Tallafen.Battle {
  public class AttackEffect_P02: AttackEffectBase<AttackTrigger>, IAttackEffect
  {
    private const int AttackNum = 2;

    /// <summary>
    /// Repeats the base rotation step, then enables the BOOM! child on about 20 of every 100 hits.
    /// </summary>
    protected override void ShowDamage(Vector3 targetPos) {
      int index = m_CurrentDamageIndex;
      m_CurrentDamage = m_Damages[index];
      m_CurrentDamageIndex++;
      if (GetDamageNum() <= m_CurrentDamageIndex) m_CurrentDamageIndex = 0;

      m_CurrentDamage.transform.position = targetPos;
      m_CurrentDamage.Play();

      int r = UnityEngine.Random.Range(0, 100);
      m_CurrentDamage.transform.FindChild("BOOM!").gameObject.SetActive(r < 20);
    }
    
    protected override int GetAttackNum() { return AttackNum; }
  }
}
