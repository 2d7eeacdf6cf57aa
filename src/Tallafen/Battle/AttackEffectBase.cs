/*
 * Drives a unit's attack visuals and hit handling. Init loads an attack-trigger prefab and a
 * damage-effect prefab from Resources, chosen by unit type and side, and clones each into a small
 * pool. Animation events call Attack, which takes the next trigger in round-robin order and
 * launches it toward the unit's target. Triggers call back into Damage when they touch something;
 * Damage checks the hit against the trigger's id, applies it through the unit and shows the next
 * pooled damage effect near the target. Subclasses size the pools and replace the loading, aiming
 * or display steps.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle {
  public class AttackEffectBase<T> : MonoBehaviour, IAttackEffect where T : MonoBehaviour, IAttackTrigger {
    public IUnit CurrentUnit { get; protected set; }
    public Transform Parent { get; protected set; }

    protected List<IAttackTrigger> m_Attacks;
    protected List<DamageEffect> m_Damages;
    protected Transform m_EffectPoint;
    protected int m_CurrentAtkIndex;
    protected int m_CurrentDamageIndex;
    protected DamageEffect m_CurrentDamage;

    /// <summary>
    /// CurrentUnit and Parent are set before the pools are built, because LoadAttack reads the
    /// unit's type and side and each trigger's Init parents itself under Parent.
    /// </summary>
    public virtual void Init(IUnit u) {
      CurrentUnit = u;
      Parent = u.effect;

      InitAttack();
      InitDamage();
    }

    public virtual void Attack(int type) {
      int index = m_CurrentAtkIndex;
      IAttackTrigger current = m_Attacks[index];
      // Round-robin over the trigger pool: with two triggers the index runs 0, 1, 0, 1. It
      // advances even when no target is found below, so that slot is skipped.
      m_CurrentAtkIndex++;
      if (GetAttackNum() <= m_CurrentAtkIndex) m_CurrentAtkIndex = 0;

      BattleObject targetObject = CurrentUnit.targetObject;  
      if (targetObject != null)
      {
        //targetObject.posの大きさはunitの大きさと同じにしたいので。0.5を足す
        Vector2 dPos = targetObject.pos - CurrentUnit.GetPos();
        Vector2 dir = dPos.normalized;
        // The start point is half a unit from the attacker toward the target, and the end point is
        // half a unit past the target. The 2D x and y map to world x and z at height 0.7, so
        // attacker (0,0) and target (4,0) give from (0.5,0.7,0) and to (4.5,0.7,0).
        Vector2 fromPos = CurrentUnit.GetPos() + dir * 0.5f;
        Vector2 toPos = targetObject.pos + dir * 0.5f;
        current.id = targetObject.id;
        current.OnStart(new Dictionary<string, object> { { "currentPos", new Vector3(fromPos.x, 0.7f, fromPos.y) }, { "targetPos", new Vector3(toPos.x, 0.7f, toPos.y) } });
        return;
      }
      // Without a set target, the first current battle target is used; if there is none, no
      // trigger starts.
      var targets = CurrentUnit.currentBattleTargets;
      if (targets.Count() > 0)
      {
        targetObject = targets.First();
        Vector2 dPos = targetObject.pos - CurrentUnit.GetPos();
        Vector2 dir = dPos.normalized;
        Vector2 fromPos = CurrentUnit.GetPos() + dir * 0.5f;
        Vector2 toPos = targetObject.pos + dir * 0.5f;
        current.id = targetObject.id;
        current.OnStart(new Dictionary<string, object> { { "currentPos", new Vector3(fromPos.x, 0.7f, fromPos.y) }, { "targetPos", new Vector3(toPos.x, 0.7f, toPos.y) } });
        return;
      }
    }

    public virtual void StopAttack() {
      m_Attacks.ForEach(attack => {
        attack.OnEnd(null);
      });
    }

    public virtual bool Damage(GameObject target, IAttackTrigger trriger) {
      UnitModel getUnitModel = target.transform.parent.GetComponent<UnitModel>();
      BattleCrystal targetCrystal = target.GetComponent<BattleCrystal>();
      if (getUnitModel != null) {
        IUnit getTargetUnit = getUnitModel.unit;
        // A trigger only damages the object whose id it was launched at, so passing through other
        // units returns false.
        if (trriger.id != getTargetUnit.id) return false;
        // A guarded hit resets damage, shows no effect and falls through to return false.
        if (getTargetUnit.GuardDamage()) {
          CurrentUnit.ResetDamage((Unit)getTargetUnit);
        }
        else {
          bool isWin = Unit.TypeMatch.Win == Singleton<UnitTypeHelper>.I.Compare(CurrentUnit, getTargetUnit);
          ShowDamage(target.transform.position);

          if (isWin) {
            getUnitModel.unit.daiDamage.GetComponentsInChildren<ParticleSystem>().ToList().ForEach(ps => { ps.Play(); });
            getUnitModel.unit.weakDamage.Play();
          }
          CurrentUnit.HitDamage((Unit)getTargetUnit);
          return true;
        }
      }
      else {
        // When the parent has no UnitModel, the object counts only if it carries a BattleCrystal
        // with the trigger's id.
        if (targetCrystal == null) return false;
        if (trriger.id != targetCrystal.id) return false;
        ShowDamage(target.transform.position);

        CurrentUnit.HitDamage(targetCrystal);
        return true;
      }
      return false;
    }

    protected virtual void InitAttack() {
      T original = LoadAttack();
      m_Attacks = new List<IAttackTrigger>();
      for (int i = 0; i < GetAttackNum(); i++) {
        IAttackTrigger effect = Instantiate(original) as IAttackTrigger;
        effect.Init(this);
        m_Attacks.Add(effect);
      }
    }
    protected virtual void InitDamage() {
      DamageEffect original = LoadDamage();
      m_Damages = new List<DamageEffect>();
      for (int i = 0; i < GetDamageNum(); i++) {
        DamageEffect effect = Instantiate(original) as DamageEffect;
        effect.transform.parent = CurrentUnit.effect;
        effect.Init(CurrentUnit);
        m_Damages.Add(effect);
      }
    }
    protected virtual T LoadAttack() {
      string unitParam = Singleton<UnitTypeHelper>.I.TypeToParam(CurrentUnit.boneType, CurrentUnit.type);
      return Resources.Load<T>(string.Format("Effect/AttackEffect/{0}/{1}/Attack", unitParam, GetSideParam((BattleSide)CurrentUnit.side)));
    }
    protected virtual DamageEffect LoadDamage() {
      string unitParam = Singleton<UnitTypeHelper>.I.TypeToParam(CurrentUnit.boneType, CurrentUnit.type);
      return Resources.Load<DamageEffect>(string.Format("Effect/AttackEffect/{0:2D}/{1}/Damage", unitParam, GetSideParam((BattleSide)CurrentUnit.side)));
    }
    protected string GetSideParam(BattleSide side) {
      // Partner, Opponent and Own all select the Own folder; every other side selects Enemy.
      switch(side) {
      case BattleSide.Partner:
      case BattleSide.Opponent:
      case BattleSide.Own:
        return "Own";
      default:
        return "Enemy";
      }
    }

    protected virtual void ShowDamage(Vector3 targetPos) {
      int index = m_CurrentDamageIndex;
      m_CurrentDamage = m_Damages[index];
      m_CurrentDamageIndex++;
      if (GetDamageNum() <= m_CurrentDamageIndex) m_CurrentDamageIndex = 0;

      // Places the effect between the camera and the target, so it is drawn in front of the target
      // model.
      m_CurrentDamage.transform.position = CalcDamagePos(BattleCameraMain.I.transform.position, targetPos, 4); ;
      m_CurrentDamage.Play();
    }
    /// <summary>
    /// Halves the distance to basePos count times, returning basePos + (pos - basePos) / 2^count.
    /// With count 4, a camera at (0,10,-16) and a target at the origin, the result is (0,0.625,-1).
    /// </summary>
    protected virtual Vector3 CalcDamagePos(Vector3 pos, Vector3 basePos, int count) {
      if (count == 0) {
        return pos;
      }
      Vector3 middlePos = (pos + basePos) / 2f;
      return CalcDamagePos(middlePos, basePos, --count);
    }

    protected virtual int GetAttackNum() { return 1; }
    protected virtual int GetDamageNum() { return 1; }

    //////// アニメーションイベントからの通知メソッド ////////
    public void AttackEvent(int type)  {
      Attack(type);
    }

    public void EndAttackEvent() {
      // Requires a UnitModel on this component's parent object.
      this.transform.parent.GetComponent<UnitModel>().CallbackMotionEvent();
    }
  }

}
