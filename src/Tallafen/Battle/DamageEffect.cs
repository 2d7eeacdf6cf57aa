/*
 * Plays a pooled hit effect. Init stops and hides it. Play shows it, plays the hit sound and
 * restarts every active child particle system, and a coroutine hides it again once none of them
 * are playing.
 */
using UnityEngine;
using System.Collections;

namespace Tallafen.Battle
{
  public class DamageEffect : MonoBehaviour {
    [SerializeField]
    protected AudioClip DamageSE;
    public IUnit CurrentUnit { get; protected set; }

    public virtual void Init(IUnit unit) {
      CurrentUnit = unit;
      foreach (ParticleSystem ps in transform.GetComponentsInChildren<ParticleSystem>()) {
        if (ps.isPlaying) {
          ps.Stop (); 
          ps.Clear ();
        }
      }
      gameObject.SetActive(false);
    }

    public virtual void Play() {
      gameObject.SetActive(true);
      CurrentUnit.PlaySE(DamageSE);
      // 子オブジェクトが持つParticleSystemも調べ、Playする
      foreach (ParticleSystem ps in transform.GetComponentsInChildren<ParticleSystem>()) {
        // Clearing first makes a reused effect restart from empty instead of adding to its earlier
        // particles.
        if (ps.isPlaying) {
          ps.Stop (); 
          ps.Clear ();
        }
      }

      // GetComponentsInChildren skips inactive objects by default, so a child that is switched off
      // is neither played nor watched.
      foreach (ParticleSystem ps in transform.GetComponentsInChildren<ParticleSystem>()) {
          ps.Play();
      }
      StartCoroutine ("WatchPlay");
  }

  // 再生中は待ち、再生終了したら自身を非表示に戻す
  protected virtual IEnumerator WatchPlay() {
    // Polls once per frame.
    while (CheckPlaying()) {
      yield return 0;
    }

    // 再生終了
    foreach (ParticleSystem ps in transform.GetComponentsInChildren<ParticleSystem>()) {
      ps.Stop();
      ps.Clear();
    }

    gameObject.SetActive(false);
    yield break;
  }
  protected virtual bool CheckPlaying() {
    // 子オブジェクトのParticle SystemがPlayingなら継続
    foreach (ParticleSystem ps in transform.GetComponentsInChildren<ParticleSystem>()) {
      if (ps.isPlaying) {
        return true;
      }
    }
    return false;
  }
  }
}
