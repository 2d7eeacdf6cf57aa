/*
 * Drives one charm button. Init fills its texts, price and icon from a JSON entry, UpdateStatus
 * applies the active and collider state, and Update counts down the remaining time against the
 * server clock. A tap confirmed by CharmList opens a confirmation dialog, and accepting it calls
 * UseItem. UseItem posts charm/use-charm and handles an error, a message, a duplicate prompt or
 * the new charm states. isOpen allows one dialog per button, while CharmList.isTouch blocks other
 * buttons until the request or dialog ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;
using Tallafen.Farm;
using Tallafen.Quest;

namespace Tallafen.Quest
{
	// チャームボタンにつけるやつ
	public class CharmSelect : MonoBehaviour 
	{
		// 名前
		[SerializeField]
		private AutoResizeTextMesh m_CharmName;
		// 説明
		[SerializeField]
		private TextMesh m_Text;
		// 金額
		[SerializeField]
		private TextMesh m_Price;
		// 効果時間
		[SerializeField]
		private TextMesh m_Time;
		// 残り時間
		[SerializeField]
		private GameObject m_RestTime;
		// 有効の表示
		[SerializeField]
		private GameObject m_Active;
		// アイコン
		[SerializeField]
		private GameObject m_Icon;
		// ローディング
		[SerializeField]
		private GameObject m_Loading;

		// アクティブな時のタイマーの背景SPライト
		[SerializeField]
		private Sprite m_ActiveSprite;
		// 非アクティブな時のタイマーの背景SPライト
		[SerializeField]
		private Sprite m_NonActiveSprite;
		// 新規の印
		[SerializeField]
		private GameObject m_New;
		// 使用時に表示するエフェクト
		[SerializeField]
		private GameObject m_ActiveAnimation;

		// パラメーター
		// ID
		private int id;
		// 名前
		private string name;
		// テキスト
		private string text;
		// タイプ
		private int type;
		// レート
		private float rate;
		// 金額
		private int price;
		// アイコンのパス
		private string iconPath;
		// 有効かどうか
		private bool active;
		// 新規の判定
		private bool isNew;
		// ボタン状態
		private bool isOpen;

		private int hour;
		private int min;
		private int sec;
		private SpriteRenderer m_SpriteRenderer;
		private BoxCollider m_BoxCollider;

		private CharmView m_CharmView;

		private Animation m_Animation;

		public GameObject Icon { get { return m_Icon; } }
		public GameObject Loading { get { return m_Loading; } }

		private string desc = string.Empty;
		/// <summary>
		/// Effect end time, which stays DateTime.MinValue from DateTime(0) until UpdateStatus reads
		/// userTime.
		/// </summary>
		private System.DateTime time = new System.DateTime(0L);
		/// <summary>
		/// Defaults to touchable when an entry has no isCollider field.
		/// </summary>
		private bool collider = true;

		public void Init(JSONObject json, CharmView charmView) {
			m_Icon.SetActive( false );
			m_CharmView = charmView;
			// 各種コンポーネントの保存
			m_SpriteRenderer = gameObject.transform.GetChild(0).GetComponent<SpriteRenderer>();
			m_BoxCollider = gameObject.GetComponent<BoxCollider>();
			m_Animation = gameObject.GetComponent<Animation> ();

			// パラメーターの取得
			id = (int)json.GetField("id").n;
			name = json.GetField("name").str;
			text = json.GetField("text").str;
			price = (int)json.GetField("price").n;
			iconPath = json.GetField("iconPath").str;

			// Runs before desc and isNew are read, and needs the components stored just above.
			UpdateStatus ( json );
			// 表示するテキスト
			if (json.HasField ("desc")) {
				desc = json.GetField ("desc").str;
			}
			// NEWフラグ
			if (json.HasField ("isNew")) {
				isNew = json.GetField ("isNew").b;
				// The NEW badge's Animator stays off until CharmList's staggered reveal calls
				// StartNewAnimation.
				StopNewAnimation();
			}
			m_New.SetActive (isNew);
			m_CharmName.SetText( name );
			// 文字チェックしてなかった場合に整形
			if (text.IndexOf ("\r") < 0 && text.IndexOf ("\n") < 0) {
				m_Text.text = WordWrap (text, 22);
			} else {
				m_Text.text = text;
			}
			// 金額
			m_Price.text = price.ToString ();
			// テクスチャの取得
			var tm = new TextureManager();
			// The icon loads here while m_Icon stays hidden, and ShowIcon loads it again and
			// reveals it.
			tm.Load(m_Icon, iconPath, ()=>{
				m_Icon.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
				return 1;
			} );
		}
		public void ShowIcon()
		{
			// The loading indicator stays until the texture arrives, and then the icon replaces
			// it.
			m_Loading.SetActive (true);
			var tm = new TextureManager();
			tm.Load(m_Icon, iconPath, ()=>{
				m_Icon.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
				m_Loading.SetActive (false);
				m_Icon.SetActive (true);
				return 1;
			} );
		}

		public void StopNewAnimation()
		{
			m_New.GetComponent<Animator> ().enabled = false;
		}
		public void StartNewAnimation()
		{
			m_New.GetComponent<Animator> ().enabled = true;
		}

		public void Update()
		{
			if (active) {

				DateTime nowDateTime = m_CharmView.Controller.UiController.ServerNow;
				// Once server time reaches the end time, the charm switches to inactive below and
				// the countdown stops.
				if( nowDateTime < time )
				{
					TimeSpan timeSpan = time.Subtract(nowDateTime);
					// Days fold into hours, so 1 day 2 h 5 min 7 s shows "26:05:07", and under an
					// hour only "05:07" is shown.
					int hours = (timeSpan.Days * 24 + timeSpan.Hours);
					if (hours == 0)
					{
						m_Time.text = timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
					}
					else
					{
						m_Time.text = hours.ToString("00") + ":" + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
					}
				}
				else
				{
					active = false;
					m_RestTime.SetActive(active);
					m_Active.SetActive(active);
					m_SpriteRenderer.sprite = m_NonActiveSprite;
				}
			}

		}

		
		// ボタン押下
		public void OnTouchButton(){
			// Runs only after OnTouchCharmEnd has set isTouch, and isOpen stops a second dialog
			// from opening on the same button.
			if (!isOpen && m_CharmView.charmList.isTouch) {
				isOpen = true;
				// With a desc, the dialog shows it and the name separately; otherwise it shows the
				// name followed by the list's useMessage.
				if( desc != string.Empty)
				{
					// ダイアログを表示する
					PopupBase<PopupDialog>.I.OpenConsumptionCookie(desc, price, name, (PopupDialog.ButtonType type) => {
						isOpen = false;
						switch(type) {
							case PopupDialog.ButtonType.Yes:
							// Returning here skips the isTouch reset, which the UseItem response
							// does instead.
							UseItem(false);
							return;
							
							default:
							// キャンセルボタンが押下された場合
							break;
						}
						// Cancel reopens the list for the next tap.
						m_CharmView.charmList.isTouch = false;
					});
				}
				else
				{
					// ダイアログを表示する
					PopupBase<PopupDialog>.I.OpenConsumptionCookie(name + m_CharmView.charmList.UseMessage, price, (PopupDialog.ButtonType type) => {
						isOpen = false;
						switch(type) {
							case PopupDialog.ButtonType.Yes:
							UseItem(false);
							return;
							
							default:
							// キャンセルボタンが押下された場合
							break;
						}
						m_CharmView.charmList.isTouch = false;
					});
				}
			}
		}
		
		// ボタンへの触り始め
		public void OnTouchCharmStart() {
			m_CharmView.charmList.OnTouchCharmStart (id);
		}
		// ボタンへの触り終わり
		public void OnTouchCharmEnd() {
			// Proceeds only for a tap that CharmList accepts, and only when no other charm tap is
			// in progress.
			if (m_CharmView.charmList.OnTouchCharmEnd (id)) {
				if( !m_CharmView.charmList.isTouch )
				{
					m_CharmView.charmList.isTouch = true;
					App.PlaySound ("SELECT");
					m_Animation.Stop ();
					animation.Play(ButtonAnimationName.Default.ToString() );
					// The dialog opens 0.1 seconds after the press animation starts.
					Util.SetTimeout(()=>{
						OnTouchButton();
					} , 0.1f);
				}
			}
			
		}

		// ボタンの通信
		private void UseItem(bool isForce = false) {
			Hashtable query = new Hashtable();

			query.Add("itemId", id);
			// isForce is only sent on the retry after the server reports a duplicate.
			if (isForce) {
				query.Add("isForce", true);
			}
			HTTP.AjaxRequest ("charm/use-charm", query, (JSONObject json) => {
				isOpen = false;
				// データに問題があった場合はエラーメッセージを表示する
				if (json.GetField ("error") != null) {
					PopupBase<PopupDialog>.I.OpenOk (json.GetField ("error").str, (PopupDialog.ButtonType bType) => {
						switch (bType) {
						case PopupDialog.ButtonType.Ok:
							m_CharmView.Hide ();
							break;
						default:
							break;
						}
					});
					return;
				}
				// データに問題があった場合はエラーメッセージを表示する
				if (json.GetField ("message") != null) {
					PopupBase<PopupDialog>.I.OpenOk (json.GetField ("message").str, (PopupDialog.ButtonType bType) => {
						switch (bType) {
						case PopupDialog.ButtonType.Ok:
							m_CharmView.Hide ();
							break;
						default:
							break;
						}
					});
					return;
				}
				// 重複していたので強制的に上書きするか聞く
				if (json.GetField ("isForce") != null) {
					PopupBase<PopupDialog>.I.OpenYesNo (json.GetField ("isForce").str, (PopupDialog.ButtonType bType) => {
						switch (bType) {
						case PopupDialog.ButtonType.Yes:
							UseItem (true);
							break;
						default:
							break;
						}
					});
					m_CharmView.charmList.isTouch = false;
					isOpen = false;
					return;
				}
				// アイテムを使用した結果を取得する
				if (json.GetField ("userCharm") != null) {
					App.PlaySound("QUEST_TOP_CHARM");
					// The userCharm list refreshes every button in the list, not just this one.
					m_CharmView.charmList.UpdateCharms (json.GetField ("userCharm"));
					var animaObj = Instantiate(m_ActiveAnimation, Vector3.zero , Quaternion.identity) as GameObject;
					animaObj.transform.parent = gameObject.transform;
					animaObj.transform.localPosition = new Vector3(0,0,-200);
					// The effect is parented at local z -200 and removed after 2 seconds.
					Destroy (animaObj, 2);
				}
				m_CharmView.charmList.isTouch = false;

				// ボタンを押せる状態にする
				isOpen = false;
			});
		}

		// 最新位状態を反映する
		public void UpdateStatus( JSONObject json ) {
			// Fields missing from the JSON keep their previous values.
			if ( json.HasField ("isActive")) {
				active = json.GetField ("isActive").b;
			}
			if ( json.HasField ("isCollider")) {
				collider = json.GetField ("isCollider").b;
				if( ! collider)
				{
					// An untouchable charm is drawn at half brightness.
					m_SpriteRenderer.color = new Color(0.5f,0.5f,0.5f,1f);
				}
			}
			// 有効なアイテムの時
			m_RestTime.SetActive (active);
			m_Active.SetActive (active);

			m_BoxCollider.enabled = collider;
			if (active) {
				// 背景の上書き
				m_SpriteRenderer.sprite = m_ActiveSprite;
				// userTime is the end time that Update counts down to, parsed with DateTime.Parse.
				time = DateTime.Parse (json.GetField ("userTime").str);
			
			} else {
				m_SpriteRenderer.sprite = m_NonActiveSprite;
			}

		}

		public void CallBackAnimation()
		{
		}

		// 指定の文字で改行する
		protected string WordWrap(string text, int wantedLength)
		{
			List<string> result = new List<string>();
			
			if (text.Length < wantedLength)
				return text;
			
			// Cuts the text into fixed chunks with no regard for words: 50 characters at width 22
			// give ceil(50/22) = 3 lines of 22, 22 and 6 characters.
			int numSections = (int)Mathf.Ceil(((float)text.Length / (float)wantedLength));
			
			for (int i = 0; i < numSections; i ++)
			{
				int nextIndex = wantedLength * i;
				
				if (nextIndex >= text.Length)
				{
					break;
				}
				else if (nextIndex + wantedLength > text.Length)
				{
					result.Add(text.Substring(nextIndex));
				}
				else
				{
					result.Add(text.Substring(nextIndex, wantedLength));
				}
			}
			
			return string.Join("\n", result.ToArray());
		}
	}
}
