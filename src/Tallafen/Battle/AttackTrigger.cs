/*
 * Implements an attack trigger as a projectile. Init parents it under the effect's Parent and
 * hides it. OnStart places it at currentPos facing targetPos and starts a per-frame move, and
 * every collider it enters is passed to the effect's Damage. A zero Target is the stop signal; it
 * is set by OnEnd, on arrival or on leaving range, after which the object hides.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace Tallafen.Battle {
  public class AttackTrigger : MonoBehaviour, IAttackTrigger {
    private const int DefaultSpeed = 10;
    public int id { get; set; }

    private BattleController m_battleController;
    public BattleController battleController {
      get {
        if (m_battleController == null) {
          m_battleController = GameObject.Find("BattleController").GetComponent<BattleController>();
        }
        return m_battleController;
      }
    }

    private IAttackEffect m_AttackEffect;
    private int m_Speed;

    public Vector3 Target;

    public AudioClip AttackSE;

    public void Init(IAttackEffect attackEffect) {
      Init(attackEffect, DefaultSpeed);
    }

    public void Init(IAttackEffect attackEffect, int speed) {
      
      this.m_AttackEffect = attackEffect;
      this.m_Speed = speed;

      this.collider.isTrigger = true;
      this.transform.parent = attackEffect.Parent;
      this.transform.localPosition = Vector3.zero;

      gameObject.SetActive(false);
    }

    public void OnStart(Dictionary<string, object> param) {
      // param must hold Vector3 values under targetPos and currentPos, or the casts throw.
      Target = (Vector3)param["targetPos"];
      this.transform.position = (Vector3)param["currentPos"];
      this.transform.rotation = Quaternion.LookRotation(Target - this.transform.position);
      gameObject.SetActive(true);
      m_AttackEffect.CurrentUnit.PlaySE(AttackSE);
      
      StartCoroutine("_StartAttack");
    }

    public void OnEnd(Dictionary<string, object> param) {
      Target = Vector3.zero;
      gameObject.SetActive(false);
    }

    void OnTriggerEnter(Collider other) {
      // The result of Damage is ignored, so the projectile keeps flying after a hit.
      m_AttackEffect.Damage(other.gameObject, this);
    }

    private IEnumerator _StartAttack() {
      //移動するときにﾀｰｹﾞｯﾄが変わったら
      while (Target != Vector3.zero) {
        // Moves at m_Speed world units per second, which is 10 by default.
        this.transform.position = Vector3.MoveTowards(this.transform.position, Target, m_Speed * Time.deltaTime);

        //なんか横に行ったりﾘﾄﾗｲしている場合 + 　ﾀｰｹﾞｯﾄがなくなると全然動かなくなるので一応消す処理
        {
          Vector2 currentPos = new Vector2(this.transform.position.x, this.transform.position.z);
          Vector2 targetPos = new Vector2(Target.x, Target.z);
          // Arrival is checked in x and z only, within a squared distance of 0.001.
          if (Target != Vector3.zero && (currentPos - targetPos).sqrMagnitude < 0.001f) {
            Target = Vector3.zero;
          }

          //射程外に行った場合
          float sqrDistance = (m_AttackEffect.CurrentUnit.GetPos() - currentPos).sqrMagnitude;
          // Stops once the squared distance from the attacker, less 5, exceeds the squared range.
          // With a squared range of 9, it stops beyond about 3.74 units.
          if ((sqrDistance - 5) > (m_AttackEffect.CurrentUnit.GetSqrRange())) {
            Target = Vector3.zero;   
          }
        }
        yield return 0;
      }
      gameObject.SetActive(false);
    }
  }

}
