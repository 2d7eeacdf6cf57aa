/*
 * Keeps the base behaviour but alternates between two damage effects.
 */
using UnityEngine;
namespace Tallafen.Battle
{
  public class AttackEffect_P12 : AttackEffectBase<AttackTrigger>, IAttackEffect
  {
    private const int DamageNum = 2;
    protected override int GetDamageNum() { return DamageNum; }

  }
}
