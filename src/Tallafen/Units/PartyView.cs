/*
 * Shows the party screen as three deck panels: the selected deck in the centre, the previous deck
 * on the left and the next deck on the right. The five decks form a ring that wraps around. OnInit
 * records where each panel rests. OnShow reloads the user, chara and deck JSON from the model
 * managers, moves the panels back to rest and fills them in. The swipe handlers move the panels
 * with the finger. On release a tween slides them to the new deck, and when it completes
 * Controller.selectUserDeckNumber changes and OnShow runs again. The main-deck and deck-name
 * buttons send HTTP requests and update the local models only when the server reply shows success.
 */
using ex2D;
using System.Collections;
using System.Linq;
using Tallafen.Common;
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Units
{
	/// <summary>
	/// パーティ確認画面.
	/// </summary>
	public class PartyView : ViewBase<UnitController>
	{
		/*--------------------------------------------------
		 * InspectorでセットするUI.
		 **************************************************/
	    [SerializeField]
		private EventDispatcher m_bodyEventDispatcher;

	    /// <summary>
	    /// Enabled in OnShow and disabled in OnHide, as is the status camera.
	    /// </summary>
	    [SerializeField]
		private Camera m_bodyCamera;

	    [SerializeField]
		private Camera m_statusCamera;

	    [SerializeField]
        private PartyInfo m_infoC;
        /// <summary>
        /// Captured once in OnInit. OnShow moves the centre panel back to this position, and every
        /// swipe offset is measured from it. The same holds for the left and right positions below.
        /// </summary>
        private Vector3 m_defInfoPosC;

	    [SerializeField]
        private PartyInfo m_infoL;
        private Vector3 m_defInfoPosL;

	    [SerializeField]
        private PartyInfo m_infoR;
        private Vector3 m_defInfoPosR;

	    [SerializeField]
		private GameObject m_pageWrapper;

	    [SerializeField]
		private Sprite m_pageOn;

	    [SerializeField]
		private Sprite m_pageOff;

	    [SerializeField]
		private CharaBodyManager m_charaBodyManager;

	    [SerializeField]
		private CharaStatusManager m_charaStatusManager;

	    [SerializeField]
	    private List<Sprite> m_typeStringSprite;

		/*--------------------------------------------------
		 * 変数.
		 **************************************************/
	    private bool m_TutorialPartyStop;

	    /// <summary>
	    /// Passed to CharaBodyManager.Show once and then reset to 0, so a value set through
	    /// DeckSetID affects only the next OnShow.
	    /// </summary>
	    private int m_DeckSetID;

	    /// <summary>
	    /// swipe スピード
	    /// </summary>
	    private float swipeSpeed;

		/// <summary>
		/// Holds the raw keyboard input until UpdateDeckName cleans it. After a successful rename
		/// it is replaced with the name the server returns.
		/// </summary>
		private string m_deckName = string.Empty;


		/// <summary>
		/// ユーザーキャラのJSONObject.
		/// </summary>
		public JSONObject jsonUserCharas { get; private set; }

		/// <summary>
		/// ユーザーユニットのJSONObject.
		/// </summary>
		public JSONObject jsonUserUnits { get; private set; }

		/// <summary>
		/// キャラ本体管理クラス.
		/// </summary>
		public CharaBodyManager CharaBodyManager { get { return m_charaBodyManager; } }

	    /// <summary>
	    /// Tutorialでパーティ選択禁止.
	    /// </summary>      
	    public bool TutorialPartyStop
	    {
	        get { return m_TutorialPartyStop; }
	        set { m_TutorialPartyStop = value; }
	    }

        /// <summary>
        /// パーティの回転をリセットするか.
        /// </summary>
        private bool m_ResetBodyRotate = true;

        /// <summary>
        /// パーティ回転をリセットするか設定.
        /// </summary>
        public bool ResetBodyRotate
        {
            get
            {
                return m_ResetBodyRotate;
            }
            set
            {
                m_ResetBodyRotate = value;
            }
        }


        /// <summary>
        /// 編成の設定DeckSetID
        /// </summary>
        public int DeckSetID
        {
            get { return m_DeckSetID; }
            set { m_DeckSetID = value; }
        }

	    /// <summary>
	    /// Tutorial用.
	    /// </summary>
	    public PartyInfo InfoC { get { return m_infoC; } }


		/// <summary>
		/// 更新処理.
		/// </summary>
		/// <remarks>カメラのレンダリング直前にタッチ操作を検知しなければジャギる.</remarks>
		void Update()
		{
			// Body-area touches are dispatched only while the controller's current view is this
			// screen.
			if(Controller.CurrentView == this) { m_bodyEventDispatcher.DispatchEvent(); }
		}


        /// <summary>
        /// 初期化.
        /// </summary>
        protected override void OnInit()
        {
            // The resting positions are read before Init, and before any swipe has moved a panel.
            m_defInfoPosC = m_infoC.transform.localPosition;
            m_defInfoPosL = m_infoL.transform.localPosition;
            m_defInfoPosR = m_infoR.transform.localPosition;
            m_infoC.Init(this);
            m_infoL.Init(this);
            m_infoR.Init(this);
            m_charaBodyManager.Init(m_charaStatusManager);
        }


		/// <summary>
		/// 表示.
		/// </summary>
		public override void OnShow()
		{
			// カメラ表示.
			m_bodyCamera.enabled = true;
			m_statusCamera.enabled = true;
            
            // モデルからのロード.
            jsonUserUnits = ModelManager<UserUnitModelManager, UserUnitModel>.I.Json;
            // The user unit and chara JSON are kept in properties so that SetDeck can look up
            // charas and pass the unit data on.
            jsonUserCharas = ModelManager<UserCharaModelManager, UserCharaModel>.I.Json;
            var curDeck = ModelManager<UserDeckModelManager, UserDeckModel>.I.Json;

            int curDeckNo = Controller.selectUserDeckNumber;
            // Decks are numbered 1 to 5 and wrap around. From deck 1 the previous deck is 5, and
            // from deck 5 the next deck is 5 % 5 + 1 = 1. From deck 3 the neighbours are 2 and 4.
            int prevDeckNo = Controller.selectUserDeckNumber - 1;
            if (prevDeckNo <= 0)
            {
                prevDeckNo = 5;
            }
            int nextDeckNo = Controller.selectUserDeckNumber % 5 + 1;

            // 現在選択されているデッキ
            var curDeckUnit = (JSONObject)curDeck.list.ToArray().Where(
                (j) => { return ((JSONObject)j).GetField("id").n == curDeckNo; }).ElementAt(0);
            // ElementAt(0) throws when no deck has the wanted id, so the deck JSON must contain
            // entries with ids 1 through 5.
            var curDeckUnits = curDeckUnit.GetField("units").list;
            // デッキ前
            var prevDeckUnit = (JSONObject)curDeck.list.ToArray().Where(
                (j) => { return ((JSONObject)j).GetField("id").n == prevDeckNo; }).ElementAt(0);
            var prevDeckUnits = prevDeckUnit.GetField("units").list;
            // デッキ後
            var nextDeckUnit = (JSONObject)curDeck.list.ToArray().Where(
                (j) => { return ((JSONObject)j).GetField("id").n == nextDeckNo; }).ElementAt(0);
            var nextDeckUnits = nextDeckUnit.GetField("units").list;

            // The panels are put back at rest before they are filled. After a tween the left or
            // right panel sits in the centre slot, so once reset the centre panel shows the newly
            // selected deck.
            m_infoC.transform.localPosition = m_defInfoPosC;
            m_infoL.transform.localPosition = m_defInfoPosL;
            m_infoR.transform.localPosition = m_defInfoPosR;
            m_infoC.Show(curDeckUnits, curDeckUnit);
            m_infoL.Show(prevDeckUnits, prevDeckUnit);
            m_infoR.Show(nextDeckUnits, nextDeckUnit);

            // Only the centre deck's units go to the body manager. The rotation-reset flag stays
            // as it was, but the DeckSetID is cleared on the next line.
            m_charaBodyManager.Show(Controller, curDeckUnits, jsonUserUnits, jsonUserCharas, m_ResetBodyRotate, m_DeckSetID);
            m_DeckSetID = 0;

			// ページ.
			for(int i = m_pageWrapper.transform.childCount, j = 0; j < i; j++)
			{
                // Pages are matched by child name. For the deck with id 3, the child named "page3"
                // gets the on sprite and every other child gets the off sprite.
                GameObject child = m_pageWrapper.transform.GetChild(j).gameObject;
                if (child.name == "page" + (int)curDeckUnit.GetField("id").n)
				{
                    child.GetComponent<SpriteRenderer>().sprite = m_pageOn;
				} else {
                    child.GetComponent<SpriteRenderer>().sprite = m_pageOff;
				}
			}
		}


		/// <summary>
		/// 非表示.
		/// </summary>
		public override void OnHide()
		{
			// カメラ非表示 (メモリ食ってるから重要).
			m_bodyCamera.enabled = false;
			// Only the cameras are turned off; the panel contents and models stay as they are.
			m_statusCamera.enabled = false;
		}


        /// <summary>
        /// デッキ設定.
        /// </summary>
        /// <param name="deck"></param>
        /// <param name="units"></param>
		private void SetDeck(GameObject deck, ArrayList units)
		{
			// Each entry gives a user chara id (ucId) and a slot number (uNo). The slot's
			// thumbnail is the child named "Chara<uNo>" and must exist.
			foreach(JSONObject unit in units)
			{
				int userCharaId = (int)unit.GetField("ucId").n;
			    int uNo = (int)unit.GetField("uNo").n;
				GameObject thumb = deck.transform.FindChild("Chara" + uNo.ToString()).gameObject;
				PartyThumb script = thumb.GetComponent<PartyThumb>();

			    // A ucId of 0 marks an empty slot, so the thumbnail is set up without any chara
			    // data.
			    if (userCharaId == 0)
			    {
			        script.Init(Controller, uNo);
			    }
			    else
			    {
			        // ElementAt(0) throws if the user chara JSON has no entry with this id.
			        JSONObject userChara = (JSONObject) jsonUserCharas.list.ToArray().Where(
			            (js) => { return ((JSONObject) js).GetField("id").n == userCharaId; }).ElementAt(0);
			        JSONObject chara = userChara.GetField("chara");
			        int charaId = (int) chara.GetField("cIId").n;
			        script.Init(Controller, uNo, userChara, jsonUserUnits, unit);
			    }
			}
		}


		/// <summary>
		/// 戻るボタン(OptionMenuButtonController経由).
		/// </summary>
		public override void OnTouchBackButton()
		{
			// Returns to the top state and closes the on-screen keyboard.
			Controller.ChangeState(UnitController.UnitState.TOP);
            Keyboard.Destroy();
		}


		/// <summary>
		/// スワイプデッキ情報.
		/// </summary>
		/// <param name="e">イベント.</param>
		public void OnSwipePartyInfo(EventHandler e)
		{
		    // Tutorial時にパーティが切り替わらない様にする.
		    if (m_TutorialPartyStop)
		    {
		        // While the tutorial blocks deck switching, the panels do not follow the finger.
		        return;
		    }

			// The offset is measured from where the touch began and clamped to ±550, so the three
			// panels move together by at most 550 units in either direction.
			float diff = e.mousePosition.current.x - e.mousePosition.first.x;
			diff = Mathf.Clamp(diff, -550f, 550f);
			m_infoC.transform.SetLocalPositionX(m_defInfoPosC.x + diff);
			m_infoL.transform.SetLocalPositionX(m_defInfoPosL.x + diff);
			m_infoR.transform.SetLocalPositionX(m_defInfoPosR.x + diff);

			// This stores the speed with the same sign as the drag. OnTouchEndPartyInfo compares it against
			// ±500 to count a fast flick as a swipe even when the drag was short.
			swipeSpeed = e.mousePosition.velocity.x / Time.deltaTime;
		}


		/// <summary>
		/// スワイプ終了デッキ情報.
		/// </summary>
		/// <param name="e">イベント.</param>
		public void OnTouchEndPartyInfo(EventHandler e)
		{
			// Tutorial時にパーティが切り替わらない様にする.
			if (m_TutorialPartyStop)
			{
                return;
			}
			string swipeType;
			float diff = e.mousePosition.current.x - e.mousePosition.first.x;
			// Dragging left more than 225, or flicking left faster than -500, moves to the next
			// deck, which slides in from the right. Dragging or flicking right moves to the
			// previous deck. For example, a drag of -100 at a speed of -800 still counts as
			// "toNext". Anything else snaps back.
			if (diff < -225f || swipeSpeed < -500f)
			{
				swipeType = "toNext";
				App.PlaySound("UNIT_DECK_SWIPE", 1, false);

			} else if (diff > 225f || swipeSpeed > 500f) {
				swipeType = "toPrev";
				App.PlaySound("UNIT_DECK_SWIPE", 1, false);

			} else {
				swipeType = string.Empty;

			}
			// The positions at release are where the tween starts. Each frame adds an offset c to
			// these positions rather than to the resting ones.
			Vector3 curInfoPosC = m_infoC.transform.localPosition;
			Vector3 curInfoPosL = m_infoL.transform.localPosition;
			Vector3 curInfoPosR = m_infoR.transform.localPosition;
			float tweenTime = 0.2f;

			// デッキ切り替えアニメ
			iTween.ValueTo(m_infoC.transform.parent.gameObject, iTween.Hash("from", 0f, "to", 1f, "time", tweenTime, "easetype", iTween.EaseType.linear,
				"onupdate", new System.Action<float>((float val) => {
					// val runs linearly from 0 to 1 over 0.2 seconds. c blends the flick's carried
					// motion (a) into the eased distance (b). At val 1 the a term drops out and
					// the easing equals 1, so c lands exactly on the full distance.
					float a, b, c;
					// This is a quartic ease-out. For example, val 0.5 gives 1 - 0.0625 = 0.9375.
					float easeVal = -Mathf.Pow(1f-val, 4f) + 1f;
					switch (swipeType)
					{
					case "toPrev":
						// The distance is what moves the left panel onto the centre's resting x.
						// For example, with the centre resting at 0 and the left panel released at
						// -400, the distance is 400. At val 0.5 with no flick speed, c = 0.9375 ×
						// 400 × 0.5 = 187.5.
						b = easeVal * (m_defInfoPosC.x - curInfoPosL.x);
						a = swipeSpeed * (tweenTime * val);
						c = b * val + a * (1f - val);
						c = Mathf.Min(c, m_defInfoPosC.x - curInfoPosL.x);	// 中心値を超えず高速移動する値にクランプ.
						m_infoC.transform.SetLocalPositionX(curInfoPosC.x + c);
						m_infoL.transform.SetLocalPositionX(curInfoPosL.x + c);
						m_infoR.transform.SetLocalPositionX(curInfoPosR.x + c);
						break;
					case "toNext":
						// Moving to the next deck the distance is negative, so Max, not Min, stops
						// c from going past it.
						b = easeVal * (m_defInfoPosC.x - curInfoPosR.x);
						a = swipeSpeed * (tweenTime * val);
						c = b * val + a * (1f - val);
						c = Mathf.Max(c, m_defInfoPosC.x - curInfoPosR.x);	// 中心値を超えず高速移動する値にクランプ.
						m_infoC.transform.SetLocalPositionX(curInfoPosC.x + c);
						m_infoL.transform.SetLocalPositionX(curInfoPosL.x + c);
						m_infoR.transform.SetLocalPositionX(curInfoPosR.x + c);
						break;
					default:
						// When snapping back, the target is the centre panel's own resting x. c is
						// not clamped here, so a flick can carry the panels past rest partway
						// through, but they still end at rest.
						b = easeVal * (m_defInfoPosC.x - curInfoPosC.x);
						a = swipeSpeed * (tweenTime * val);
						c = b * val + a * (1f - val);
						m_infoC.transform.SetLocalPositionX(curInfoPosC.x + c);
						m_infoL.transform.SetLocalPositionX(curInfoPosL.x + c);
						m_infoR.transform.SetLocalPositionX(curInfoPosR.x + c);
						break;
					}
				}),
				"oncomplete", new System.Action(() => {
					// Once the panels have settled, the selected deck number steps down or up. It
					// wraps from 1 to 5 and from 5 to 1. OnShow then refills all three panels. If
					// no swipe was recognised, the deck does not change.
					switch(swipeType)
					{
					case "toPrev":
                        Controller.selectUserDeckNumber--;
                        if (Controller.selectUserDeckNumber <= 0)
                        {
                            Controller.selectUserDeckNumber = 5;
                        }
                        // スワイプ後は慣性を停止してランダムにパーティを開かない様にする
                        ResetBodyRotate = true;
                        swipeSpeed = 0.0f;
                        // The rotation-reset flag is set to true here, so this OnShow resets the
                        // body rotation.
                        OnShow();
                        break;
					case "toNext":
                        Controller.selectUserDeckNumber++;
                        if (Controller.selectUserDeckNumber > 5)
                        {
                            Controller.selectUserDeckNumber = 1;
                        }
                        // スワイプ後は慣性を停止してランダムにパーティを開かない様にする
                        ResetBodyRotate = true;
                        swipeSpeed = 0.0f;
                        OnShow();
                        break;
					default:
						break;
					}
				})
            ));
		}

        
		/// <summary>
		/// スワイプ body領域.
		/// </summary>
		/// <param name="e">イベント.</param>
		public void OnSwipeBodyArea(EventHandler e)
		{
			// This uses the movement since the latest sample, not since the touch began, so the
			// spin follows the per-frame drag. The value is clamped to ±550, scaled by the body
			// manager's coefficient, and converted to radians.
			float diff = e.mousePosition.current.x - e.mousePosition.latest.x;
			diff = Mathf.Clamp(diff, -550f, 550f);
			m_charaBodyManager.swipeSpeed = diff * m_charaBodyManager.swipeCoff * Mathf.Deg2Rad;
		}


		/// <summary>
		/// メインデッキ切り替えボタン.
		/// </summary>
		public void OnTouchChangeMainDeck()
		{
		    // Tutorial時にメインパーティ切り替えを禁止する
		    if (m_TutorialPartyStop)
		    {
		        return;
		    }

			// Asks the server to make the selected deck the main deck, showing the communicating
			// indicator while the request is in flight.
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			Hashtable parameter = new Hashtable();
			parameter.Add("N", Controller.selectUserDeckNumber);
			HTTP.AjaxRequest("deck/change-deck", parameter,
				new WWWJsonResponse(
					(data) => {
						UiController.GetInstance().NativeSceneManager.HideLoading();
						// If the reply has an "error" or "message" field, only its text is shown
						// and no local state changes.
						if(data.GetField("error") != null)
						{
							PopupDialog.I.OpenOk(data.GetField("error").str, 
							(bType) => {
								switch(bType)
								{
								case PopupDialog.ButtonType.Ok:
									break;
								}
							});
						} else if (data.GetField("message") != null) {
							PopupDialog.I.OpenOk(data.GetField("message").str, 
							(bType) => {
								switch(bType)
								{
								case PopupDialog.ButtonType.Ok:
									break;
								}
							});
						} else {
							// On success the local model's "dN" field, the controller's main deck
							// number and the top view's deck number all take the selected deck.
							// Only the centre panel gets the main icon.
							JSONObject json = ModelManager<MyModelManager, MyModel>.I.Json;
							JSONObject deckNoJson = new JSONObject((int)Controller.selectUserDeckNumber);
						    Controller.userDeckNumber = Controller.selectUserDeckNumber;
						    Controller.TopView.nowDeckNo = Controller.selectUserDeckNumber;
							json.SetField("dN", deckNoJson);
							ModelManager<MyModelManager, MyModel>.I.Json = json;
						    m_infoC.SetMainIcon(true);
						    m_infoL.SetMainIcon(false);
						    m_infoR.SetMainIcon(false);
						    // 説明を出しているときはタッチできないようにする
						    m_charaBodyManager.SetAllColliderEnable(false);

						    // Once the info dialog is closed, touches on the bodies come back, the
						    // top view's force-party button is hidden and the screen returns to
						    // the top state.
						    PopupDialog.I.OpenOk(Util.Translate("PARTY_CHANGE_INFO"), (bType) => { m_charaBodyManager.SetAllColliderEnable(true); Controller.TopView.HideForcePartyButton(); Controller.ChangeState(UnitController.UnitState.TOP); });
						}
					}
				),
				null,
				null,
				() => {
                    UiController.GetInstance().NativeSceneManager.HideLoading();
				}
			);
		}


		/// <summary>
		/// デッキ名変更ボタン.
		/// </summary>
        public void OnTouchEditDeckName()
        {
            // The keyboard opens with the centre panel's current name already filled in, and the
            // entered text goes straight to UpdateDeckName.
            Keyboard.OpenInfo openInfo = new Keyboard.OpenInfo();
            openInfo.text = m_infoC.partyName;
            Keyboard.GetInstance().Open(openInfo,
                      (inputText) =>
                      {
                          this.m_deckName = inputText;
                          UpdateDeckName();
                      }
                );
        }

		/// <summary>
		/// デッキ名保存.
		/// </summary>
		private void UpdateDeckName()
		{
			// Carriage returns, line feeds and double quotes are removed, and each backslash
			// becomes a full-width ＼. For example, a"b\c becomes ab＼c. The length checks run after
			// this cleaning, so input made only of line breaks counts as empty. Length is counted
			// in string.Length units, with a maximum of 12.
			m_deckName = m_deckName.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\"", string.Empty).Replace("\\", "＼");

			Hashtable parameter = new Hashtable();
			string errMsg = string.Empty;
			if (m_deckName.Length == 0)
			{
				errMsg =  "パーティ名を入力してください";
			} else if (m_deckName.Length > 12)
			{
				// 12文字以内
				errMsg = "12文字以内で入力してください";
			}
			// A rejected name is never sent. Body touches stay off while the error dialog is open.
			if (errMsg != string.Empty)
			{
				m_charaBodyManager.SetAllColliderEnable(false);
				PopupDialog.I.OpenOk(errMsg, (type) => m_charaBodyManager.SetAllColliderEnable(true));
				return;
			}
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			// The request sends the cleaned name together with the selected deck number, not the
			// main deck number.
			parameter.Add("deckName", m_deckName);
            parameter.Add("deckNum", Controller.selectUserDeckNumber);
			HTTP.AjaxRequest("deck/editdeckname", parameter,
				new WWWJsonResponse(
					(data) => {
						UiController.GetInstance().NativeSceneManager.HideLoading();
						// Touches are turned off only while the success dialog is open, and come
						// back when it closes.
						if (data.GetField("success") != null)
						{
							// The panel name, m_deckName and the whole user deck model are
							// replaced with the server's values only after the dialog is closed. A
							// reply without "success" shows nothing and changes nothing.
							m_charaBodyManager.SetAllColliderEnable(false);
							PopupDialog.I.OpenOk("名前を変更しました", 
							(bType) => {
					m_infoC.SetName(data.GetField("newDeckName").str);
					m_deckName = data.GetField("newDeckName").str;
					ModelManager<UserDeckModelManager, UserDeckModel>.I.Json = data.GetField("userDecks");
									m_charaBodyManager.SetAllColliderEnable(true);
							});
						}
					}
				),
				null,
				null,
				() => {
                    UiController.GetInstance().NativeSceneManager.HideLoading();
				}
			);
		}

        /// <summary>
        /// タイプ文字画像
        /// </summary>
        /// <param name="typeID"></param>
        /// <returns></returns>
        public Sprite GetTypeSprite(int typeID)
        {
            // typeID starts at 1, so type 1 uses element 0. A typeID of 0, or one larger than the
            // sprite count, throws.
            return m_typeStringSprite[typeID - 1];
        }
	}
}
