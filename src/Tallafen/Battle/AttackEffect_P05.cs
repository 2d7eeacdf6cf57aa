/*
 * Runs a continuous particle attack. Init attaches the single trigger to a mouth bone, and
 * animation events start it with type 1 and end it with type 3; other types do nothing. The
 * trigger's collider reports every object it touches, so Damage here makes no id check. Instead it
 * accepts any attackable unit on another side, or an attackable crystal, and cycles through five
 * damage effects.
 */
using UnityEngine;

namespace Tallafen.Battle {
  public class AttackEffect_P05 : AttackEffectBase<AttackParticleTrigger>, IAttackEffect {
    private const int DamageNum = 5;

    private enum Type {
      Start = 1,
      END = 3
    }

    public override void Init(IUnit u) {
      CurrentUnit = u;
      // Parent is this bone instead of the unit's effect transform, so the trigger moves with the
      // head.
      Parent = transform.FindChild("Root/Spine/Head/Neck/Face/Mouth");
      InitAttack();
      InitDamage();
    }

    public override void Attack(int type) {
      IAttackTrigger attack = m_Attacks[0];
      switch (type) {
        case (int)Type.Start:
          attack.OnStart(null);
          break;
        case (int)Type.END:
          attack.OnEnd(null);
          break;
      }
    }

    public override void StopAttack() {
      IAttackTrigger attack = m_Attacks[0];
      if (attack != null) attack.OnEnd(null);
    }

    public override bool Damage(GameObject target, IAttackTrigger trriger) {
      UnitModel getUnitModel = target.transform.parent.GetComponent<UnitModel>();
      BattleCrystal targetCrystal = target.GetComponent<BattleCrystal>();

      // A unit that fails the side or attackable test falls to the crystal branch, which then also
      // requires a BattleCrystal.
      if (getUnitModel != null
        && getUnitModel.unit.side != CurrentUnit.side
        && CurrentUnit.IsAttackable((Unit)getUnitModel.unit, 0)
      ) {
        if (getUnitModel.unit.GuardDamage()) {
          CurrentUnit.ResetDamage((Unit)getUnitModel.unit);
        } else {
          ShowDamage(target.transform.position);
          CurrentUnit.HitDamage((Unit)getUnitModel.unit);
          return true;
        }
      }
      else {
        if(targetCrystal != null && CurrentUnit.IsAttackable(targetCrystal, 0)) {
          ShowDamage(target.transform.position);
          CurrentUnit.HitDamage(targetCrystal);
          return true;
        }
      }
      return false;
    }

    protected override void ShowDamage(Vector3 targetPos) {
      base.ShowDamage(targetPos);
      int r = UnityEngine.Random.Range(0, 100);
      m_CurrentDamage.transform.FindChild("bo").gameObject.SetActive(r < 20);
    }

    protected override int GetDamageNum() { return DamageNum; }
  }
}
