/*
 * Shows a hit object without touching any particle system. Play is ignored while the object is
 * already visible; otherwise it shows the object with the hit sound and hides it two seconds
 * later.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Tallafen.Battle {
  public class DamageEffect_P15: DamageEffect {
    [SerializeField]
    private Animator m_Animator;

    public override void Init(IUnit unit) {
      CurrentUnit = unit;
      m_Animator = GetComponent<Animator>();
      gameObject.SetActive(false);
    }

    public override void Play() {
      if (gameObject.activeSelf) return;
      gameObject.SetActive(true);
      CurrentUnit.PlaySE(DamageSE);
      StartCoroutine(_SetTimeout(() => {
        gameObject.SetActive(false);
      }, 2));
    }

    IEnumerator _SetTimeout(Action action, float time) {
      yield return new WaitForSeconds(time);
      if (action != null) action();
    }
  }
}
