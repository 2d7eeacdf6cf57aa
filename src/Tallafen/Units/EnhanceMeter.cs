/*
 * Each frame, the horizontal mouse position sets the meter material's cutoff, filling the gauge;
 * Init separately caches a child's event dispatcher.
 */
using UnityEngine;
namespace Tallafen.Units{
	/// <summary>
	/// 強化ゲージを表示するユニット
	/// </summary>
	public class EnhanceMeter : MonoBehaviour {
		public GameObject m_Meter = null;
		private Common.EventDispatcher m_EventDispatcher = null;
		public Common.EventDispatcher EventDispatcher{get{return m_EventDispatcher;}}
		public void Init(){
			m_EventDispatcher = transform.FindChild("CharaListCamera").GetComponent<Common.EventDispatcher>();
		}

		public void Reset(){
		}

		public void Update(){
			// The mouse x maps to a clamped 0–1 range, so 480 on a 1920-pixel screen gives 0.25.
			m_Meter.renderer.material.SetFloat("_Cutoff", Mathf.InverseLerp(0, Screen.width, Input.mousePosition.x));
		}
	}
}
