/*
 * Three slide switches on the settings screen, each a knob dragged sideways between -50 and 50
 * that snaps to one end on release and stores "on" or "off" in SettingView.settingStatus. A
 * changed value is posted to usersetting/replace, and the reply's "setting" replaces the user
 * setting model. While a knob is dragged the view's SlideFrame is disabled. Init must run before
 * any touch or Update, since it sets the view these use. Turning the gold pass on first asks
 * usersetting/password whether a password exists; turning it off goes through the confirmation
 * view.
 */
using System.Collections;
using UnityEngine;
using Tallafen.Common;
using Tallafen.Farm;

namespace Tallafen.Status
{
	/// <summary>
	/// Switch for the farm night notice; it is tied to the farm notice switch below.
	/// </summary>
	public class FarmNightNoticeBox : MonoBehaviour {
		
		private SettingView m_view;
		
		[SerializeField]
		private GameObject m_button;
		[SerializeField]
		private BoxCollider m_collider;
		
		/// <summary>
		/// Knob ends in local x; the left end means "off", the right end "on".
		/// </summary>
		private float m_MinPosX = -50;
		private float m_MaxPosX = 50;
		private float globalDefaultPositionX;
		private float localDefaultPositionX;
		private float localPositionX;
		
		public void Init(SettingView view) {
			m_button.SetActive(false);
			
			m_view = view;
			// Any stored value other than "off" puts the knob at the "on" end.
			if (m_view.settingStatus["farmNightNotice"] == "off") {
				localPositionX = m_MinPosX;
			} else {
				localPositionX = m_MaxPosX;
			}
			TransformWrapper.SetLocalPositionX(m_button.transform, localPositionX);
			
			m_button.SetActive(true);
		}
		
		void Update()
		{
			// Called every frame in which the farm notice is off while this switch's collider is
			// still enabled.
			if (!m_view.IsFarmNoticeON() && m_collider.enabled) {
				// FarmNotice が OFF になった時に Farm夜の通知設定する
				m_view.SetFarmNightNotice(false);
			}
		}
		
		/// <summary>
		/// Remembers where the pointer and the knob started, so the move and end handlers can shift
		/// the knob by the pointer's offset.
		/// </summary>
		public void OnTouchStart(EventHandler e) {
			m_view.SlideFrame.SetEnable(false);
			globalDefaultPositionX = e.mousePosition.current.x;
			localDefaultPositionX = m_button.transform.localPosition.x;
		}
		
		public void OnTouchMove(EventHandler e) {
			float globalPositionX = e.mousePosition.current.x;
			// Example: the knob starts at 50 and the pointer goes from 300 to 220, giving 50 +
			// (-80) = -30; a result below -50 would be held at -50.
			localPositionX = localDefaultPositionX + (globalPositionX - globalDefaultPositionX);
			if (localPositionX < m_MinPosX) {
				localPositionX = m_MinPosX;
			} else if (localPositionX > m_MaxPosX) {
				localPositionX = m_MaxPosX;
			}
			TransformWrapper.SetLocalPositionX(m_button.transform, localPositionX);
		}
		
		public void OnTouchEnd(EventHandler e) {
			float globalPositionX = e.mousePosition.current.x;
			localPositionX = localDefaultPositionX + (globalPositionX - globalDefaultPositionX);
			// The offset is not clamped here; only its sign counts, so -30 snaps to -50 ("off"),
			// and exactly 0 snaps to 50 ("on").
			if (localPositionX < 0) {
				localPositionX = m_MinPosX;
			} else {
				localPositionX = m_MaxPosX;
			}
			TransformWrapper.SetLocalPositionX(m_button.transform, localPositionX);
			
			// Released on the side it already had: no request is sent.
			if ((localPositionX < 0 && m_view.settingStatus["farmNightNotice"] == "off")
				|| (localPositionX > 0 && m_view.settingStatus["farmNightNotice"] == "on")) {
				m_view.SlideFrame.SetEnable(true);
				return;
			}

			if (localPositionX < 0) {
				m_view.settingStatus["farmNightNotice"] = "off";
			} else {
				m_view.settingStatus["farmNightNotice"] = "on";
			}
			
			// SlideFrame is enabled again right after the request is sent, not when the reply
			// arrives.
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			Hashtable sendData = new Hashtable();
			sendData.Add("farmNightNotice", m_view.settingStatus["farmNightNotice"]);
			HTTP.AjaxRequest("usersetting/replace", sendData,
				(JSONObject data) => {
					UiController.GetInstance().NativeSceneManager.HideLoading();
					ModelManager<UserSettingModelManager, UserSettingModel>.I.Json = data.GetField("setting");
					// The popup shows only while the farm notice is on.
					if (UiController.GetInstance().IsFarmNotice()) {
						PopupDialog.I.OpenOk(Util.Translate("FARM_LOCAL_NOTIFICATION_CONFIRM"), (PopupDialog.ButtonType type) => {});
					}
				},
				null,
				null,
				()=>{
					// サーバー側の処理を終えてからサーバー通信リトライ画面に遷移
					UiController.GetInstance().NativeSceneManager.HideLoading();
				}
			);
			
			m_view.SlideFrame.SetEnable(true);
		}
	}
	
	/// <summary>
	/// Switch for the farm notice; its new value also decides the night notice's value.
	/// </summary>
	public class FarmNoticeBox : MonoBehaviour {
		
		private SettingView m_view;
		
		[SerializeField]
		private GameObject m_button;
		
		private float m_MinPosX = -50;
		private float m_MaxPosX = 50;
		private float globalDefaultPositionX;
		private float localDefaultPositionX;
		private float localPositionX;
		
		public void Init(SettingView view) {
			m_button.SetActive(false);
			
			m_view = view;
			if (m_view.settingStatus["farmNotice"] == "off") {
				localPositionX = m_MinPosX;
			} else {
				localPositionX = m_MaxPosX;
			}
			TransformWrapper.SetLocalPositionX(m_button.transform, localPositionX);
			
			m_button.SetActive(true);
		}
		
		public void OnTouchStart(EventHandler e) {
			m_view.SlideFrame.SetEnable(false);
			globalDefaultPositionX = e.mousePosition.current.x;
			localDefaultPositionX = m_button.transform.localPosition.x;
		}
		
		public void OnTouchMove(EventHandler e) {
			float globalPositionX = e.mousePosition.current.x;
			localPositionX = localDefaultPositionX + (globalPositionX - globalDefaultPositionX);
			if (localPositionX < m_MinPosX) {
				localPositionX = m_MinPosX;
			} else if (localPositionX > m_MaxPosX) {
				localPositionX = m_MaxPosX;
			}
			TransformWrapper.SetLocalPositionX(m_button.transform, localPositionX);
			
		}
		
		public void OnTouchEnd(EventHandler e) {
			// Captured by the reply handler: true when the farm notice was just turned on.
			bool	bNightEnable = false;

			float globalPositionX = e.mousePosition.current.x;
			localPositionX = localDefaultPositionX + (globalPositionX - globalDefaultPositionX);
			if (localPositionX < 0) {
				localPositionX = m_MinPosX;
			} else {
				localPositionX = m_MaxPosX;
			}
			TransformWrapper.SetLocalPositionX(m_button.transform, localPositionX);
			
			if ((localPositionX < 0 && m_view.settingStatus["farmNotice"] == "off")
				|| (localPositionX > 0 && m_view.settingStatus["farmNotice"] == "on")) {
				m_view.SlideFrame.SetEnable(true);
				return;
			}
			
			if (localPositionX < 0) {
				m_view.settingStatus["farmNotice"] = "off";
				bNightEnable = false;
			} else {
				m_view.settingStatus["farmNotice"] = "on";
				bNightEnable = true;
			}

			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			Hashtable sendData = new Hashtable();
			sendData.Add("farmNotice", m_view.settingStatus["farmNotice"]);
			HTTP.AjaxRequest("usersetting/replace", sendData,
				(JSONObject data) => {
					UiController.GetInstance().NativeSceneManager.HideLoading();
					ModelManager<UserSettingModelManager, UserSettingModel>.I.Json = data.GetField("setting");

					// MySetting Update後に実行
					m_view.SetFarmNightNotice(bNightEnable);

					// Off after the reply: the farm's local notification is cancelled; on: the
					// confirmation popup opens.
					if (!UiController.GetInstance().IsFarmNotice()) {
						Native.CancelLocalNotification(FarmController.LOCAL_NOTIFICATION_ID);
					} else {
						// FarmNotice が ON になった時、メッセージ表示する
						PopupDialog.I.OpenOk(Util.Translate("FARM_LOCAL_NOTIFICATION_CONFIRM"), (PopupDialog.ButtonType type) => {});
					}
				},
				null,
				null,
				()=>{
					// サーバー側の処理を終えてからサーバー通信リトライ画面に遷移
					UiController.GetInstance().NativeSceneManager.HideLoading();
				}
			);
			
			m_view.SlideFrame.SetEnable(true);
		}
	}
	
	
	/// <summary>
	/// Switch for the gold pass, with a reset button that shows only while the pass is on.
	/// </summary>
	public class GoldPassBox : MonoBehaviour {
		
		private SettingView m_view;
		
		[SerializeField]
		private GoldPassConfView m_goldPassConfView;
		
		public GoldPassConfView goldPassConfView
		{
			set { m_goldPassConfView = value; }
			get { return m_goldPassConfView; }
		}
		
		[SerializeField]
		private GameObject m_button;
		
		private float m_MinPosX = -50;
		private float m_MaxPosX = 50;
		private float globalDefaultPositionX;
		private float localDefaultPositionX;
		private float localPositionX;
		
		[SerializeField]
		private GameObject m_resetButton;
		
		/// <summary>
		/// True from release until the change finishes; it makes OnTouchStart ignore new drags
		/// meanwhile.
		/// </summary>
		private bool m_changing;
		
		public void Init(SettingView view) {
			m_button.SetActive(false);
			
			m_view = view;
			
			SetIconPosition();
			
			// The confirmation view finishes the turn-off by sending the "off" already stored; its
			// error callback puts "on" back and moves the knob again.
			m_goldPassConfView.completeCallback = ()=>{
				UpdateGoldPass();
			};
			m_goldPassConfView.errorCallback = ()=>{
				// ここ通るのあり得なす
				m_view.settingStatus["goldPass"] = "on";
				SetIconPosition();
				m_view.SlideFrame.SetEnable(true);
			};
		}
		
		/// <summary>
		/// Moves the knob to match settingStatus and shows the reset button only for "on".
		/// </summary>
		public void SetIconPosition() {
			if (m_view.settingStatus["goldPass"] == "off") {
				localPositionX = m_MinPosX;
				m_resetButton.SetActive(false);
			} else {
				localPositionX = m_MaxPosX;
				m_resetButton.SetActive(true);
			}
			TransformWrapper.SetLocalPositionX(m_button.transform, localPositionX);
			
			m_button.SetActive(true);
		}
		
		/// <summary>
		/// Sends the stored value; only on a successful reply are the knob, SlideFrame and
		/// m_changing restored.
		/// </summary>
		private void UpdateGoldPass() {
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			Hashtable sendData = new Hashtable();
			sendData.Add("goldPass", m_view.settingStatus["goldPass"]);
			HTTP.AjaxRequest("usersetting/replace", sendData,
				(JSONObject data) => {
					UiController.GetInstance().NativeSceneManager.HideLoading();
					ModelManager<UserSettingModelManager, UserSettingModel>.I.Json = data.GetField("setting");
					SetIconPosition();
					m_view.SlideFrame.SetEnable(true);
					m_changing = false;
				},
				null,
				null,
				()=>{
					// サーバー側の処理を終えてからサーバー通信リトライ画面に遷移
					UiController.GetInstance().NativeSceneManager.HideLoading();
				}
			);
			
		}
		
		/// <summary>
		/// The change view's submit and close both just enable SlideFrame again.
		/// </summary>
		public void OnTouchChangeGoldPassButton() {
			m_view.goldPassChangeView.OnTouchSubmitCallback = ()=>{
				m_view.SlideFrame.SetEnable(true);
			};
			m_view.goldPassChangeView.OnTouchCloseCallback = ()=>{
				m_view.SlideFrame.SetEnable(true);
			};
			m_view.SlideFrame.SetEnable(false);
			m_view.goldPassChangeView.Show();
		}
		
		/// <summary>
		/// SlideFrame stays disabled until a callback of the change enables it.
		/// </summary>
		public void OnTouchStart(EventHandler e) {
			if (m_changing) {
				return;
			}
			m_view.SlideFrame.SetEnable(false);
			globalDefaultPositionX = e.mousePosition.current.x;
			localDefaultPositionX = m_button.transform.localPosition.x;
			
		}
		
		public void OnTouchMove(EventHandler e) {
			float globalPositionX = e.mousePosition.current.x;
			localPositionX = localDefaultPositionX + (globalPositionX - globalDefaultPositionX);
			if (localPositionX < m_MinPosX) {
				localPositionX = m_MinPosX;
			} else if (localPositionX > m_MaxPosX) {
				localPositionX = m_MaxPosX;
			}
			TransformWrapper.SetLocalPositionX(m_button.transform, localPositionX);
			
		}
		
		/// <summary>
		/// Set first, so a drag started while the request or a view is pending is ignored.
		/// </summary>
		public void OnTouchEnd(EventHandler e) {
			m_changing = true;
			float globalPositionX = e.mousePosition.current.x;
			localPositionX = localDefaultPositionX + (globalPositionX - globalDefaultPositionX);
			if (localPositionX < 0) {
				localPositionX = m_MinPosX;
			} else {
				localPositionX = m_MaxPosX;
			}
			TransformWrapper.SetLocalPositionX(m_button.transform, localPositionX);
			
			if ((localPositionX < 0 && m_view.settingStatus["goldPass"] == "off")
				|| (localPositionX > 0 && m_view.settingStatus["goldPass"] == "on")) {
				m_view.SlideFrame.SetEnable(true);
				m_changing = false;
				return;
			}
			
			if (localPositionX < 0) {
				m_view.settingStatus["goldPass"] = "off";
			} else {
				m_view.settingStatus["goldPass"] = "on";
			}

			// Turning on: with no password in the reply, the edit view opens, where closing
			// reverts to "off" and submitting sends "on"; with a password, "on" is sent at once.
			if (m_view.settingStatus["goldPass"] == "on") {
				UiController.GetInstance().NativeSceneManager.ShowCommunicating();
				HTTP.AjaxRequest("usersetting/password", null,
					(JSONObject data) => {
						UiController.GetInstance().NativeSceneManager.HideLoading();
						if (data.GetField("password") == null) {
							m_view.goldPassEditView.OnTouchCloseCallback = ()=>{
								m_view.settingStatus["goldPass"] = "off";
								SetIconPosition();
								m_view.SlideFrame.SetEnable(true);
								m_changing = false;
							};
							m_view.goldPassEditView.OnTouchSubmitCallback = ()=>{
								UpdateGoldPass();
							};
							m_view.goldPassEditView.Show();
						} else {
							UpdateGoldPass();
						}
					},	
					null,
					null,
					()=>{
						// サーバー側の処理を終えてからサーバー通信リトライ画面に遷移
						UiController.GetInstance().NativeSceneManager.HideLoading();
					}
				);
			} else {
				// Turning off: m_changing is cleared at once, but SlideFrame stays disabled until
				// the confirmation view calls back.
				m_goldPassConfView.Show();	
				m_changing = false;
			}
			
		}
		
	}
}
