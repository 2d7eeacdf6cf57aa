/*
 * Fetches the charm list from the server and lays out one CharmSelect button per entry, plus an
 * optional notice window, inside a vertically sliding frame. Init must run before Show, because it
 * sets up the slide frame and registers the list with the UiController for drag events. Buttons
 * report touch start and end here so that a tap can be told apart from a drag. The public isTouch
 * flag lets only one charm tap proceed at a time, and UpdateCharms pushes the server's new states
 * to the existing buttons after a charm is used.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;
using Tallafen.Farm;
using Tallafen.Quest;


namespace Tallafen.Quest
{
	public class CharmList : MonoBehaviour, ISlideEventReceiver
	{

		const int SLIDE_CHARM_MAX_PER_PAGE = 4;	// 一ページのチャームのカウント
		const int SLIDE_CHARM_MAX_SIZE = 880;	// スライドできるチャームの高さ
		const float SLIDE_CHARM_HEIGHT = 200f;	// チャームの高さ
		// チャームの選択ボタン
		[SerializeField]
		private CharmSelect m_CharmSelectPrefab;
		// チャーム画面の背景
		[SerializeField]
		private GameObject m_BackGround;
		// スライドさせる枠
		[SerializeField]
		private SlideFrame m_SlideFrame;
		// スライドさせるオブジェクトの親
		[SerializeField]
		private Transform m_SlideOrigin;
		// チャームの通知画面
		[SerializeField]
		private GameObject m_CharmNoticePrefab;
		// チャームの通知画面の枠
		private exSpriteBorder m_CharmNotiveBorder;

		// チャームのJSON
		private JSONObject m_CharmListJson;
		// UiController
		private UiController m_UiController;
		// チャームの上限を見たCharmViewのスクリプト
		private CharmView m_CharmView;
		// すべてのチャームを配列で管理
		private List<CharmSelect> m_CharmSelects;

		// スライド中かどうか
		public bool isTouch;
		// チャームの使用後のメッセージのテキスト
		private string m_UseMessage = string.Empty;
		public string UseMessage
		{
			get { return m_UseMessage; }
		}
		// ロングタップ時に画面が下にズちゃうから
		private Vector2 m_TouchMove = Vector2.zero;

		/// <summary>
		/// Id of the charm currently held, where 0 means none; OnMove only tracks movement while it
		/// is nonzero.
		/// </summary>
		private int m_CharmId = 0;

		public void Init(UiController controller, CharmView charmView) {
			m_SlideFrame.Init(0f);
			m_SlideFrame.SetEnable(false);
			m_SlideFrame.setArrowDownPosition(-500f);
			m_UiController = controller;
			m_CharmView = charmView;
			m_UiController.AddSlideEventReceiver( this );
		}

		public void Show() {
			GetCharmList();
			// Clearing isTouch lets the newly shown buttons accept a tap again.
			isTouch = false;
		}

		public void Hide() {
			// 子オブジェクトの削除
			foreach (Transform child in m_SlideOrigin.transform) {
				Destroy (child.gameObject);
			}
		}
		private void GetCharmList() {
			// 通信にてチャームの一覧を取得する
			HTTP.AjaxRequest("charm/get-charm-list", null, (JSONObject json) => {
				// データに問題があった場合は終了する
				if (json.GetField("error") != null) {
					return;
				}
				// データに問題があった場合は終了する
				if (json.GetField("message") != null) {
					return;
				}

				// ルートのJSON
				m_CharmListJson = json.GetField("charms");
				// プッシュメッセージのテキスト
				if (json.GetField("charms") != null) {
					// useMessage is read only when a charms field exists, and it is appended to
					// charm names in the confirmation dialog.
					m_UseMessage = json.GetField("useMessage").str;
				}

				// ベースになる箍を決めて配置していく
				m_CharmSelects = new List<CharmSelect>();

				// Each button moves 200 down before it is placed, so the buttons land at y 250,
				// 50, -150, -350 and so on.
				float charmBaseY = 450f;
				// ボタンを表示する
				foreach (JSONObject charm in m_CharmListJson.list) {
					// チャームの高さを考慮して動かす線を上にずらしていく
					charmBaseY -= SLIDE_CHARM_HEIGHT;
			
					// チャームを表示する
					var charmButton = Instantiate(m_CharmSelectPrefab, new Vector3(0,charmBaseY ,0), Quaternion.identity) as CharmSelect;
					charmButton.Init(charm, m_CharmView);
					charmButton.gameObject.transform.parent = m_SlideOrigin;
					TransformWrapper.SetLocalPosition(charmButton.gameObject.transform, 0, charmBaseY, 0);

					SlideListItemBaseNonCollider nonColliderBase = charmButton.transform.GetComponentInChildren<SlideListItemBaseNonCollider> ();
					nonColliderBase.Init (null, Vector3.zero, m_CharmSelects.Count, false, true ,1f);

					// リストに加えていく
					m_CharmSelects.Add(charmButton);
				}

				// 通知ウインドウを表示する
				if (json.GetField("notice") != null) {
					// 通知ウインドウを表示する
					var notice = Instantiate(m_CharmNoticePrefab, Vector3.zero , Quaternion.identity) as GameObject;
					notice.transform.parent = m_SlideOrigin;

					SlideListItemBaseNonCollider nonColliderBase = notice.transform.GetComponentInChildren<SlideListItemBaseNonCollider> ();
					// The notice is placed 100 below the last button's y.
					nonColliderBase.Init (null, new Vector3(0,charmBaseY - 100,0), m_CharmSelects.Count + 1, false, true ,1f);

					// 文字の量に応じて表示する大きさを変える
					m_CharmNotiveBorder = notice.GetComponent<exSpriteBorder>();
					notice.transform.FindChild("Text").GetComponent<TextMesh> ().text = json.GetField("notice").str;
					// The border grows to fit the text plus 110 units of padding, and
					// setSlideFrame uses this height.
					m_CharmNotiveBorder.height = notice.transform.FindChild("Text").renderer.bounds.size.y + 110;
				}

				// アニメーションを開始する
				setAnimation();
				setSlideFrame();
			});
		}

		private void setAnimation() {
			int counter = m_SlideOrigin.childCount;
			// Children appear one after another, 0.1 seconds apart, so the fifth one starts after
			// 0.4 seconds.
			for (int cnt = 0; cnt < counter; cnt++) {
				Transform btn = m_SlideOrigin.GetChild(cnt);
				Util.SetTimeout(cnt * 0.1f ,()=>{
					// ボタン本体のアニメーションを表示する
					if(btn != null)
					{
						SlideListItemBaseNonCollider charmBase = btn.GetComponentInChildren<SlideListItemBaseNonCollider>();
						if(charmBase != null)
						{
							charmBase.Show( true );
						}
						CharmSelect charmSelect = btn.GetComponent<CharmSelect>();
						if(charmSelect != null)
						{
							charmSelect.ShowIcon();
							charmSelect.StartNewAnimation();
						}
						btn.GetChild(0).gameObject.SetActive(true);
					}
				}); 
			}
		}

		private void setSlideFrame()
		{
			int charmCounter = m_CharmSelects.Count;

			m_SlideFrame.ResetPosition ();
			m_SlideFrame.gameObject.SetActive (true);
			// With a notice, scrolling is measured in height: for example, 3 charms (600) plus a
			// 300 notice make 900, which is over 880, so the frame slides 20.
			if ( m_CharmNotiveBorder != null)
			{
				// 通知ウインドを考慮して描画する長さを決める
				m_SlideFrame.SetEnable( charmCounter * (int)SLIDE_CHARM_HEIGHT + m_CharmNotiveBorder.height > SLIDE_CHARM_MAX_SIZE);
				int rest = charmCounter * (int)SLIDE_CHARM_HEIGHT + (int)m_CharmNotiveBorder.height - SLIDE_CHARM_MAX_SIZE;
				if( rest < 0 )
				{
					rest = 0;
				}
				m_SlideFrame.SetSlideRange(rest);
			} else
			{
				// Without a notice it counts buttons: more than 4 enables sliding, and 6 buttons
				// give (6 - 4) * 200 = 400 of range.
				m_SlideFrame.SetEnable(charmCounter > SLIDE_CHARM_MAX_PER_PAGE);
				int rest = charmCounter - SLIDE_CHARM_MAX_PER_PAGE;
				if(rest < 0){
					rest = 0;
				}
				m_SlideFrame.SetSlideRange(CharmList.SLIDE_CHARM_HEIGHT * rest);
			}
		}

		
		// ドラッグイベント
		public void OnMove( Vector2 move ) {
			// タッチ中だったら
			if (m_CharmId != 0) {
				// Absolute x and y are summed, so back-and-forth dragging still counts toward the
				// 50-unit tap limit.
				m_TouchMove += new Vector2 (System.Math.Abs(move.x), System.Math.Abs(move.y));
			}
			// The frame moves whether or not a charm is held, so dragging on a button still
			// scrolls the list.
			m_SlideFrame.Move( move.y);
		}
		
		// インターフェースの実体を返す
		public UnityEngine.Object GetObject() {
			return this;
		}

		public void OnTouchCharmStart(int charmId) 
		{
			m_CharmId = charmId;
			m_TouchMove = Vector2.zero;
		}

		public bool OnTouchCharmEnd (int charmId)
		{
			return OnTouchEnd (charmId);
		}
		public bool OnTouchEnd(int charmId) 
		{
			// ID が違う場合はスルー
			if (m_CharmId != charmId) {
				// Any touch end, matching or not, clears the held id and the movement so the next
				// touch starts fresh.
				m_CharmId = 0;
				m_TouchMove = Vector2.zero;
				return false;
			}

			m_CharmId = 0;
			// ズれてた場合はスキップ
			if (m_TouchMove.x + m_TouchMove.y > 50) {
				m_TouchMove = Vector2.zero;
				return false;   
			} 
			m_TouchMove = Vector2.zero;
			return true;
		}

		public void UpdateCharms(JSONObject json) {
			int cnt = 0;

			// データの上書き

			foreach (JSONObject charm in json.list) {
				// Entries are matched to buttons by position, so the nth entry of the response
				// updates the nth button.
				if( m_CharmSelects [cnt] != null) {
					m_CharmSelects [cnt].UpdateStatus (charm);
				}
				cnt++;
			}
		}
	}
}
