/*
 * Wraps one particle effect instance. Awake stops its root particle system and, for
 * BuildingHealing, also stops the CircleUp child system. Play reactivates the object, then sizes
 * and starts those systems. IsPlaying reports only the root system's state, which the manager uses
 * to decide whether an instance is free.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleEffect : MonoBehaviour {
	public enum Name {
		None            = 0,
		BuildingHealing = 400,
		BuildingCrystalHealing = 401,
	}
	
	/// <summary>
	/// Chooses the extra branch in Awake, ScaleSize and Play; only BuildingHealing has one, and
	/// other names drive just the root system.
	/// </summary>
	[SerializeField] Name effectName;
	[SerializeField] int soundId;
	ParticleSystem m_particleSystem;
	Animator m_CircleAnimator;
	List<ParticleSystem> m_particleSystems = new List<ParticleSystem>();
	[SerializeField] Vector3 m_originalLocalEulerAngles;
	
	public Vector2 pos;
	public Vector2 targetPos;
	public float scale = 1.0f; // 特效大小
	
	Dictionary<ParticleSystem, float> initSizes = new Dictionary<ParticleSystem, float>(); // 记录特效初始大小
	
	void Awake() {
		m_particleSystem = GetComponent<ParticleSystem>();
		// The root may have no ParticleSystem; then IsPlaying always returns false.
		if (m_particleSystem) {
			m_particleSystem.Stop();
		}
		switch (effectName) {
		case Name.BuildingHealing:
			m_particleSystems.Add(transform.FindChild("CircleUp").GetComponent<ParticleSystem>());
			m_CircleAnimator = transform.FindChild("Circle").GetComponent<Animator>();
			
			foreach (var ps in m_particleSystems) {
				ps.Stop();
			}
			break;
		}
	}
	
	public bool IsPlaying() {
		var bPlaying = false;
		if (m_particleSystem != null) {
			bPlaying = m_particleSystem.isPlaying;
		}
		return bPlaying;
	}
	
	public void ScaleSize() { // 等比缩放至配置的大小
		switch (effectName) {
		case Name.BuildingHealing:
			foreach (var ps in m_particleSystems) {
				// Same size rule as Play, so scale 0.5 gives a startSize of 1.5.
				ps.startSize = scale * 3f;
			}
			break;
		}
	}
	
	public void ResetSize() { // 恢复特效初始大小
		// Restores each recorded size and then empties the map, so a second call in a row changes
		// nothing.
		foreach (var ps in initSizes.Keys) {
			ps.startSize = initSizes[ps];
		}
		initSizes.Clear();
	}
	
	public void Play() {
		gameObject.SetActive(true);
		if (m_particleSystem) {
			m_particleSystem.Play();
		}
		switch (effectName) {
		case Name.BuildingHealing:
			foreach (var ps in m_particleSystems) {
				// The size is set again on every Play, so a new scale value takes effect on the
				// next play.
				ps.startSize = scale * 3f;
				ps.Play();
			}
			break;
		}
	}

}
