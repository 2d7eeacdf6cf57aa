/*
 * Sends a present/accept request for a single present when its row's button is tapped, then has
 * the owning PresentController reload its current page. Init must run first to supply the
 * controller and the present id. A 0.3-second timer, counted down in Update, ignores taps that
 * come too soon after the last one, and the button hides itself while the request is out. The
 * response data and messages are kept on this button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Present.Data;

namespace Tallafen.Common
{
	public class PresentSelectButton : EventListener {
		
		private int m_presentId;
		private PresentController m_controller;
		
		[SerializeField]
		private TextMesh m_desc;

		// プレゼント受取データ
		private PresentAcceptData m_PresentAcceptData;
		// プレゼント受取メッセージ
		public PresentAcceptMessage m_PresentAcceptMessage;
		// プレゼント受取拒否メッセージ
		public PresentNotAcceptMessage m_PresentNotAcceptMessage;
		// プレゼント受取データ
		public PresentAcceptData PresentAccept { get { return m_PresentAcceptData; } }
		// プレゼント受取メッセージ
		public PresentAcceptMessage PresentAcceptMessage { get { return m_PresentAcceptMessage; } }
		// プレゼント受取拒否メッセージ
		public PresentNotAcceptMessage PresentNotAcceptMessage { get { return m_PresentNotAcceptMessage; } }

		private float m_Timer = 0.0f;
		private const float m_Interval = 0.3f;
		
		public void Init(PresentController controller, PresentController.PresentInfo presentInfo) {
			this.m_controller = controller;
			this.m_presentId = presentInfo.id;
		}
		
		void Start()
		{
		}

		void Update() 
		{
			if (m_Timer > 0.0f) 
			{
				m_Timer -= Time.deltaTime;
			}
		}
		
		public override void OnTouchStart(EventDispatcher.MousePosition mPos)
		{
		}
		
		public override void OnTouchMove(EventDispatcher.MousePosition mPos)
		{
		}
		
		public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
		{
		}
		
		public override void OnTouch(EventDispatcher.MousePosition mPos)
		{
			if (this.m_Timer > 0.0f) {
				return;
			}
			// Taps within m_Interval seconds of an accepted tap are dropped.
			m_Timer = m_Interval;

			var list = new JSONOutStream();
			list.List();
			// The server expects a JSON list of ids even for a single present.
			list.Content(this.m_presentId);
			list.End();

			Hashtable ht = new Hashtable();
			ht.Add("ids", list.Serialize());
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			gameObject.SetActive(false);

			HTTP.AjaxRequest("present/accept", ht, new WWWJsonResponse(delegate(JSONObject json) {
				UiController.GetInstance().NativeSceneManager.HideLoading();
				ModelManager<InfoModelManager, InfoModel>.I.ClearModel();
				// Since the pager already exists, this reloads curPage. If that page held only one
				// present and curPage is 2 or more, PresentController steps back a page.
				this.m_controller.Init(m_controller.curPage);

				// レスポンスデータを保持する
				m_PresentAcceptData = new PresentAcceptData(json);
				// メッセージを保持する
				m_PresentAcceptMessage = new PresentAcceptMessage(json);
				// 拒否時のメッセージを保持する
				m_PresentNotAcceptMessage = new PresentNotAcceptMessage(json);
			}), null, null, delegate {
				UiController.GetInstance().NativeSceneManager.HideLoading();
			});
		}
	}
}
