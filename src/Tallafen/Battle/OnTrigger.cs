/*
 * Forwards each OnTriggerEnter on this object to the OnTriggerExitCallback delegate, and does
 * nothing while that delegate is null.
 */
using System;
using UnityEngine;

namespace Tallafen.Battle
{
  public class OnTrigger : MonoBehaviour {
    public Action<Collider> OnTriggerExitCallback;

    void OnTriggerEnter(Collider other) {
      if (OnTriggerExitCallback != null) {
        OnTriggerExitCallback(other);   
      }
    }
  }
}
