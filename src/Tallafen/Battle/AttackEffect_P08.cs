/*
 * Keeps the base behaviour but rotates through three attack triggers.
 */
using UnityEngine;

namespace Tallafen.Battle {
  public class AttackEffect_P08: AttackEffectBase<AttackTrigger>
  {
    private const int AttackNum = 3;
    
    protected override int GetAttackNum() { return AttackNum; }
  }
}
