/*
 * Shows one randomly chosen particle effect from a set, moved toward the battle camera, and hides
 * itself when done. Play stops the previous choice and starts a new one. WatchPlay then polls each
 * frame until none of its particle systems is playing, clears them and deactivates the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;

namespace Tallafen.Battle{
    public class WeakEffect : MonoBehaviour
	{
		[SerializeField]
		List<GameObject> m_WeakEffect;

		private GameObject m_CurrentTarget;
		
		public void Init(){
			m_WeakEffect.ForEach (go => {
				foreach (var ps in go.transform.GetComponentsInChildren<ParticleSystem>()) {
					if (ps.isPlaying) {
						ps.Stop();
						ps.Clear();
					}
				}
			});
			gameObject.SetActive(false);
		}
		
		public void Play(){
			// Zeroing the local position makes the base point the parent's position.
			transform.localPosition = Vector3.zero;
			
			gameObject.SetActive(true);
			if (m_CurrentTarget != null) {
				foreach (var ps in m_CurrentTarget.transform.GetComponentsInChildren<ParticleSystem>()) {
					if (ps.isPlaying) {
						ps.Stop ();
						ps.Clear ();
					}
				}
			}
						
			transform.position = CalcDamagePos(Singleton<BattleCameraMain>.I.transform.position, transform.position, 4);
			// Integer Range excludes the upper bound, so indices run from 0 to Count-1.
			m_CurrentTarget = m_WeakEffect [Random.Range (0, m_WeakEffect.Count)];
			foreach (var ps in m_CurrentTarget.transform.GetComponentsInChildren<ParticleSystem>()) {
				ps.Play ();
			}
			
			StartCoroutine ("WatchPlay");
		}
		
		private IEnumerator WatchPlay(){
			while (CheckPlaying ()) {
				yield return 0;
			}
			foreach (var ps in m_CurrentTarget.transform.GetComponentsInChildren<ParticleSystem>()) {
				ps.Stop ();
				ps.Clear ();
			}
			gameObject.SetActive(false);
			yield break;
		}
		private bool CheckPlaying(){
			foreach (var ps in m_CurrentTarget.transform.GetComponentsInChildren<ParticleSystem>()) {
				if (ps.isPlaying) {
					return true;
				}
			}
			return false;
		}
		
		
		private Vector3 CalcDamagePos(Vector3 pos, Vector3 basePos, int count){
			if (count == 0) {
				return pos;
			}
			// Each step halves the distance to basePos, so count 4 leaves 1/16 of the camera
			// offset. For example, base (0,0,0) and camera (0,16,-16) give (0,1,-1).
			var newPos = (pos + basePos) / 2.0f;
			return CalcDamagePos (newPos, basePos, count = count - 1);
		}
	}
}
