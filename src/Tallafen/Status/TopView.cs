/*
 * Status top menu view. On init it stores the user's deck number from the model's "dN" field and
 * initializes each item. On show it reveals the items in steps between 0.1 and 0.5 s and fetches
 * info counts for the present and friend badges. Buttons either open a web page, or hide all items
 * and then change the controller's state from the hide callback.
 */
using System;

using UnityEngine;

using Tallafen.Common;

using SM = Tallafen;

namespace Tallafen.Status
{
	public class TopView : ViewBase<StatusController>
	{
		// バラけて表示する時間インターバル幅
		public const float INTERVAL_TIME = 0.1f;

		[SerializeField]
		private GameObject m_statusPrefab;

		private UnityEngine.GameObject m_statusController;

		[SerializeField]
		private TopItem m_myStatus;
		[SerializeField]
		private TopItem m_news;
		[SerializeField]
		private TopItem m_present;
		[SerializeField]
		private TopItem m_friend;
		[SerializeField]
		private TopItem m_setting;
		[SerializeField]
		private TopItem m_help;
		[SerializeField]
		private TopItem m_cookie;
		[SerializeField]
		private TopItem m_serial;

		protected override void OnInit()
		{
			// Copies the integer field "dN" of the user model into the controller's deck number.
			Controller.userDeckNumber = Common.ModelManager<MyModelManager, MyModel>.I.Json.GetField("dN").i;

			m_myStatus.Init();
			m_news.Init();
			m_present.Init();
			m_friend.Init();
			m_setting.Init();
			m_help.Init();
			m_cookie.Init();
			m_serial.Init();
		}
		
		// ビューの表示時処理
		public override void OnShow()
		{
			App.PlaySound("PAGE", 1.0f, false); 
			
			Controller.UiController.SetBackButtonVisible (false);
			Controller.UiController.SetBgVisible (true);
			Controller.UiController.SetTitle (Util.Translate("STATUS_TITLE_STATUS"));
			
			Util.SetTimeout(()=>{m_myStatus.Show();}, INTERVAL_TIME);
			Util.SetTimeout(()=>{m_news.Show(); m_cookie.Show();}, 0.2f);
			Util.SetTimeout(()=>{m_present.Show();
				// When m_IsShFrIn is false, the friend item's Guide child is deactivated; at 0.5 s
				// the serial item is shown only when the flag is true.
				if(!StatusController.m_IsShFrIn)
				{
					m_friend.transform.FindChild("Guide").gameObject.SetActive(false);
				}
				m_friend.Show();
			}, 0.3f);
			Util.SetTimeout(()=>{m_setting.Show(); m_help.Show();}, 0.4f);
			Util.SetTimeout(()=>{ if(StatusController.m_IsShFrIn){m_serial.Show();} }, 0.5f);

			// 通知情報を取得
			InfoModelManager.I.GetModel((InfoModel infoModel)=>{
				// プレゼントと、フレンド、メッセージの件数を集計する
				int presentCount = 0;
				int friendCount = 0;
				// Counts are summed by type: "present" goes to the present badge, while "message"
				// and "friend" are added together for the friend badge, and other types are
				// ignored. For example, present 2, message 1 and friend 3 give badges of 2 and 4.
				// A zero total hides the badge instead.
				foreach(InfoModel.InfoData infoData in infoModel.InfosData)
				{
					if(infoData.type == "present")
					{
						presentCount += infoData.count;
					}
					else if(infoData.type == "message" || infoData.type == "friend")
					{
						friendCount += infoData.count;
					}
				}
				// 件数をセットする
				if(presentCount > 0)
				{
					m_present.SetNotification(presentCount);
				}
				else
				{
					m_present.HideNotification();
				}

				if(friendCount > 0)
				{
					m_friend.SetNotification(friendCount);
				}
				else
				{
					m_friend.HideNotification();
				}
            });
		}
		
		// ビューの非表示時処理
		public override void OnHide()
		{
			Hide(null);
		}

		public void Hide(Action callback)
		{
			m_myStatus.Hide(null);
			m_news.Hide(null);
			m_present.Hide(null);
			m_friend.Hide(null);
			m_setting.Hide(null);
			m_help.Hide(null);
			m_serial.Hide(null);
			// The callback goes only to the cookie item, which is hidden last. TopItem.Hide calls
			// it synchronously, so it runs after every item has been reset but before the back
			// button is shown again.
			m_cookie.Hide(callback);
			Controller.UiController.SetBackButtonVisible(true);
		}

		/// <summary>
		/// Empty, so the controller's delayed back-button forwarding does nothing on the top menu.
		/// </summary>
		public override void OnTouchBackButton()
		{
		}
		
		public void OnTouchStatusButton()
		{
		    Controller.ChangeState(StatusController.StatusState.MY_STATUS);
		}
		
		public void OnTouchNewsButton()
		{
			// 最新情報ページへ
			Controller.UiController.WebViewManager.SetTitle (Util.Translate("WEB_TITLE_NEWS"));
			Controller.UiController.WebViewManager.Open("/news-unity/list", null, true, null);
		}
		
		public void OnTouchPresentButton()
		{
			// Hide runs its callback at once, so the state change follows immediately after the
			// items are reset.
			Hide(()=>
			{
				Controller.ChangeState(StatusController.StatusState.PRESENT);
			});
		}
		
		public void OnTouchFriendButton()
		{
			Hide(()=>
			{
				Controller.ChangeState(StatusController.StatusState.FRIEND_TOP);
			});
		}
		
		public void OnTouchSetting()
		{
			Hide(()=>
			{
				Controller.ChangeState(StatusController.StatusState.SETTING);
			});
		}
		
		public void OnTouchHelpButton()
		{
			// ヘルプへ
			Controller.UiController.WebViewManager.SetTitle (Util.Translate("WEB_TITLE_HELP"));
			Controller.UiController.WebViewManager.Open("/help", null, true, null);
		}
		
		public void OnTouchCookieButton()
		{
			Hide(()=>
			{
				Controller.ChangeState(StatusController.StatusState.COOKIE);
			});
		}
		
		public void OnTouchSerialButton()
		{
			Hide(()=>
			{
				Controller.ChangeState(StatusController.StatusState.SERIAL);
			});
		}
	}
}
