/*
 * Plays or stops two particle systems together as one smoke effect.
 */
using UnityEngine;

public class Smoke : MonoBehaviour {

	[SerializeField]
	private ParticleSystem m_Smoke1;

	[SerializeField]
	private ParticleSystem m_Smoke2;

 	public void Stop() {
		m_Smoke1.Stop();
		m_Smoke2.Stop();
	}

	public void Play() {
		m_Smoke1.Play();
		m_Smoke2.Play();
	}
}
