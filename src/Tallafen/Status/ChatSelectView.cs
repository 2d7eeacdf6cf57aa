/*
 * Fills the chat balloon objects from the user's saved chat records and runs the panel for picking
 * one to change. Init keeps the owning MyStatusController, prepares the sliding frame and requests
 * the chat model, whose callback fills each balloon's sprite and text. A touched balloon's number
 * goes to the controller's ChatChangeView as this panel slides away. Close and the close button
 * return to the status top view.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class ChatSelectView : MonoBehaviour {

		MyStatusController m_controller;
		[SerializeField] private List<GameObject> m_chats;
		[SerializeField] private List<Sprite> m_balloons;
		[SerializeField] private ChatChangeView m_chatChangeView;
		Tallafen.Common.SlideListItemBaseNonCollider m_SlideItem;
		int chatNo = 1;
		List<string> m_lines = new List<string>();

		public void Init( MyStatusController controller )
		{
			m_controller = controller;
			gameObject.SetActive( true );

			m_SlideItem = gameObject.transform.FindChild( "Frame" ).GetComponent<Tallafen.Common.SlideListItemBaseNonCollider>();
			if( m_SlideItem )
			{
				m_SlideItem.Init( null, m_SlideItem.transform.localPosition , 1, false, true ,1.0f );
			}

			//作成
			UserChatModelManager.I.GetModel( delegate(JSONObject userChats)
			{
				OnInit();
				return;
			});
		}

		public void OnInit()
		{
			foreach (JSONObject userChat in UserChatModelManager.I.Json.list)
			{
				// Each record's "no" and "balloonId" are 1-based, so a record with no 3 and
				// balloonId 2 puts m_balloons[1] and its text on m_chats[2].
				m_chats[(int)userChat.GetField("no").n-1].GetComponent<SpriteRenderer>().sprite = m_balloons[(int)userChat.GetField("balloonId").n - 1];
				m_chats[(int)userChat.GetField("no").n-1].transform.FindChild("Text").GetComponent<TextMesh>().text = userChat.GetField("text").str;
			}
		}

		public void Show()
		{
			m_controller.ChangeViewState( MyStatusView.ViewState.CHAT_SELECT );

			if(m_SlideItem)
			{
				m_SlideItem.Show(true);
			}
		}

		public void Hide()
		{
			if(m_SlideItem)
			{
				m_SlideItem.Hide(false);
			}
		}

		private void Start()
		{
		}


		private void Update()
		{
		}

		public void OnTouchBalloon( EventHandler handler )
		{
			// The touched balloon's EventHandler sends itself; its param must be a plain integer,
			// otherwise int.Parse throws.
			string param = handler.param;
			chatNo = int.Parse(param);
			m_controller.chatChangeView.Show(chatNo);
			Hide();
		}

		public void Close()
		{
			Hide();
			// Unlike OnTouchCloseButton, this also slides the chat change view out.
			m_controller.chatChangeView.Hide(false);
			m_controller.Show();
		}

		public void OnTouchCloseButton()
		{
			Hide();
			m_controller.Show();
		}
	}
}
