/*
 * Runs one new-golem reveal. Init fills the model and clears the fade sprite, and StartAnim plays
 * the model animation while fading the backdrop to alpha 0.5. A touch closes the reveal only after
 * the model reports its intro done. Closing fades out and shrinks the model, whose completion
 * tells the controller and destroys the reveal.
 */
using System;
using UnityEngine;

namespace Tallafen.Farm {
	public class NewGolemGet : MonoBehaviour {
		private NewGolemGetModel m_Model;
		private SpriteRenderer m_Fade;
		private bool m_IsEnableClose;
		private GolemController m_Controller;
		private int m_Id;

		public void Init(GolemController controller, int id, JSONObject data) {
			m_Controller = controller;
			m_Id = id;
			m_Model = transform.FindChild("Model").GetComponent<NewGolemGetModel>();
			m_Model.Init(this, m_Controller.FarmView.FarmController, data);
			m_Fade = transform.FindChild("Fade").GetComponent<SpriteRenderer>();
			// The backdrop starts fully transparent.
			SetAlphaColor(0.0f);
			m_IsEnableClose = false;
		}
		
		public void StartAnim() {
			m_Model.StartAnim();
			// Stopping first keeps an earlier fade from fighting this one.
			iTween.Stop(gameObject);
			iTween.ValueTo(
				gameObject,
				iTween.Hash(
					"from", 0.0f,
					"to", 0.5f,
					"time", 0.5f,
					"easetype", iTween.EaseType.linear,
					"onupdate", (Action<float>)((nowValue)=>{
						SetAlphaColor(nowValue);
					})
				)
			);
		}
		
		public void OnCompleteStartAnim() {
			m_IsEnableClose = true;
		}
		
		public void OnCompleteCloseAnim() {
			// The controller is told before destruction so it can start the next queued reveal.
			m_Controller.OnCompleteNewGolemGet(m_Id);
			Destroy(gameObject);
		}
		
		public void OnTouch() {
			if(m_IsEnableClose) {
				CloseAnim();
			}
		}
		
		public void CloseAnim() {
			m_Model.CloseAnim();
			iTween.Stop(gameObject);
			// The fade starts from the current alpha, so closing mid-fade does not jump.
			float nowA = m_Fade.color.a;
			iTween.ValueTo(
				gameObject,
				iTween.Hash(
					"from", nowA,
					"to", 0.0f,
					"time", 0.2f,
					"easetype", iTween.EaseType.linear,
					"onupdate", (Action<float>)((nowValue)=>{
						SetAlphaColor(nowValue);
					})
				)
			);
		}
		
		private void SetAlphaColor(float alpha) {
			m_Fade.color = new Color(
				m_Fade.color.r,
				m_Fade.color.g,
				m_Fade.color.b,
				alpha
			);
		}
	}
}
