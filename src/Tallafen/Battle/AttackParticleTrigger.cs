/*
 * Implements an attack trigger as a particle burst with an optional collider. Init attaches it
 * under the effect's Parent, tilted 30 degrees, and wires the collider to call the effect's Damage
 * on contact. OnStart plays the particles and sound and enables the collider. OnEnd, called
 * explicitly or 1.5 seconds later by a timer, stops them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace Tallafen.Battle {
	public class AttackParticleTrigger : MonoBehaviour, IAttackTrigger {
		public int id { get; set; }
		[SerializeField]
		private ParticleSystem m_AttackParticle;

		[SerializeField]
		private Collider m_Collider;
		public AudioClip AttackSE;

		private IAttackEffect m_AttackEffect;

		public void Init(IAttackEffect attackEffect) {
			Init(attackEffect, 0);
		}

		public void Init(IAttackEffect attackEffect, int speed) {

			this.m_AttackEffect = attackEffect;

			this.transform.parent = attackEffect.Parent;
			this.transform.localPosition = Vector3.zero;
			this.transform.localRotation = Quaternion.Euler(-30,0,0);
			if (m_Collider != null)
			{
				OnTrigger trigger = m_Collider.gameObject.AddComponent<OnTrigger>();
		    // OnTrigger invokes this callback from OnTriggerEnter, so each collider that enters
		    // reports a hit, and the result of Damage is ignored.
		    trigger.OnTriggerExitCallback = (other) => {
		      m_AttackEffect.Damage(other.gameObject, this);
		    };
				m_Collider.enabled = false;
			}
		}

		public void OnStart(Dictionary<string, object> param) {
			m_AttackParticle.Play();
			m_AttackEffect.CurrentUnit.PlaySE(AttackSE);
			if (m_Collider != null)
			{
				m_Collider.enabled = true;	
			}
			StartCoroutine(WatchEffectTimer());
		}

		public void OnEnd(Dictionary<string, object> param) {
			// Acts only while the particle is playing, so the timer's call after an explicit end
			// does nothing.
			if (m_AttackParticle.isPlaying)
			{
				m_AttackParticle.Stop();
			  m_AttackEffect.CurrentUnit.StopSE();
				if (m_Collider != null)
				{
					m_Collider.enabled = false;	
				}
			}
		}

		
    IEnumerator WatchEffectTimer()
    {
      yield return new WaitForSeconds(1.5f);
      OnEnd(null);
    }
    
	}
}
