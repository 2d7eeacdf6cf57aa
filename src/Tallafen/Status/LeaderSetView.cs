/*
 * Shows the detail screen for one owned character and lets the player lock it, play its voice,
 * view its combine skill and make it leader. setUserChara stores the id and calls showUserChara,
 * which finds the character in the cached user-character JSON and fills the labels, meter, icons
 * and skill range image from it. The lock button posts to the server, merges the reply into the
 * cache and redraws the screen. A successful leader request refreshes the leader images elsewhere.
 * The back button closes an open combine-skill popup before it returns to the leader list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class LeaderSetView : ViewBase<StatusController>
	{
		[SerializeField]
		GameObject				m_topOrigin;
		[SerializeField]
		GameObject				m_charaBody;
		[SerializeField]
		GameObject				m_loadingIndicator;
		[SerializeField]
		TextMesh				m_lv;
		[SerializeField]
		GameObject				m_expMeter;
		[SerializeField]
		exSpriteFont			m_expText;
		[SerializeField]
		TextMesh				m_hp;
		[SerializeField]
		TextMesh				m_atk;
		[SerializeField]
		TextMesh				m_skillName;
		[SerializeField]
		AutoNewLineTextMesh		m_skillDesc;
		[SerializeField]
		GameObject				m_skillRangeImage;
		[SerializeField]
		GameObject				m_setButton;
		[SerializeField]
		TextMesh				m_skillGattaiName;
		[SerializeField]
		SpriteRenderer			m_lock;
		[SerializeField]
		GameObject				m_voiceButton;
		/// <summary>
		/// Index 0 is shown for unlocked characters and index 1 for locked ones.
		/// </summary>
		[SerializeField]
		List<Sprite>			m_favIcons;
		[SerializeField]
		GameObject				m_partyIcon;
		[SerializeField]
		SpriteRenderer			m_unitType;
		[SerializeField]
		SpriteRenderer			m_unitTypeText;
		/// <summary>
		/// Indexed by the character's type minus one, so type 1 maps to element 0; m_unitTextIcons
		/// uses the same indexing.
		/// </summary>
		[SerializeField]
		List<Sprite>			m_unitIcons;
		[SerializeField]
		List<Sprite>			m_unitTextIcons;
		/// <summary>
		/// Each star object's name must parse as an integer, or int.Parse throws while the screen
		/// is being drawn.
		/// </summary>
		[SerializeField]
		List<GameObject>		m_rarityStars;
		[SerializeField]
		GameObject				m_gattaiInfoButton;
		[SerializeField]
		PopupGattaiInfo			m_gattaiInfoPopupPrefab;

		/// <summary>
		/// Non-null while a combine-skill popup exists; the back button hides it instead of
		/// leaving, and the info button creates a new one only while this is null.
		/// </summary>
		private PopupGattaiInfo	m_gattaiInfoPopup;

		private int				m_userCharaId;
		/// <summary>
		/// JSON of the character being shown; OnTouchLockButton reads its id and current lock state
		/// from here.
		/// </summary>
		JSONObject				userChara;
		private int				m_SelectCIID;

		/// <summary>
		/// Flipped on every voice button press so the two voice clips alternate; showUserChara
		/// resets it to false on every redraw.
		/// </summary>
		private bool			m_VoiceChangerFlag;

		/// <summary>
		/// Passed to the combine-skill popup; showUserChara resets both values whenever the
		/// character has a skill, so a character without a combine skill does not inherit the
		/// previous one's values.
		/// </summary>
		private int				m_CombineSkillID;
		private string			m_CombineSkillDesc = string.Empty;

		GameObject m_beforeParam;
		GameObject m_afterParam;

		/**
		 * 初期化
		 */
		protected override void OnInit()
		{
		}

		/**
		 * 表示
		 */
		public override void OnShow()
		{
			Controller.UiController.SetFooterVisible(false);

			//変更ボタンの表示
			m_setButton.SetActive(true);

		}
	
		/**
		 * 戻る
		 */
		public override void OnTouchBackButton()
		{
			// An open popup takes priority, so a single back press only hides it and stays on this
			// screen.
			if (m_gattaiInfoPopup != null) {
				m_gattaiInfoPopup.Hide();

			} else {
				//非表示オブジェクトがアクティブになっていたら、非表示にする
				if (m_loadingIndicator != null && m_loadingIndicator.activeInHierarchy){
					m_loadingIndicator.SetActive(false);
				}

				Controller.ChangeState(StatusController.StatusState.LEADER_LIST);
			}
		}

		/**
		 * 表示設定
		 */
		public void setUserChara(int userCharaId)
		{
			m_userCharaId = userCharaId;
			showUserChara();
		}

		/**
		 * キャラ情報表示
		 */
		public void showUserChara()
		{
			m_topOrigin.SetActive(true);

			//ユーザーキャラクター情報
			JSONObject userChars = ModelManager<UserCharaModelManager, UserCharaModel>.I.Json;
			// ElementAt(0) throws when no cached character has this id, so m_userCharaId must be
			// present in the user-character cache.
			userChara	= userChars.list.ToArray()
							.Where(j => ((JSONObject)j).GetField("id").n == m_userCharaId)
							.ElementAt(0) as JSONObject;

			JSONObject charaData = userChara.GetField("chara");

			int cIId = (int)charaData.GetField("cIId").n;
			m_SelectCIID = cIId;

			m_loadingIndicator.SetActive(true);

			// Clearing the sprite before the asynchronous load keeps the previous character's body
			// from showing while the loading indicator is up.
			m_charaBody.GetComponent<SpriteRenderer>().sprite = null;
			CharaManager.I.LoadCharaBodySprite(
				cIId,
				m_charaBody.GetComponent<SpriteRenderer>()
				, (Sprite)=>
				{
					m_loadingIndicator.SetActive(false);

					// サイズとスプライトの高さの差を位置で調整
					Sprite spr = m_charaBody.GetComponent<SpriteRenderer>().sprite;
					// For a centred pivot this keeps the sprite's lower edge at -240: a 400-high
					// texture gives y = -240 + 200 = -40.
					m_charaBody.transform.SetLocalPositionY(-240 + (spr.textureRect.height / 2));
				}
			);

			Controller.UiController.SetTitle(charaData.GetField("nm").str);
			m_lv.text		= (int)userChara.GetField("lv").n + "/<color=#fe8422>" + (int)userChara.GetField("maxLv").n + "</color>";
			m_hp.text		= ((int)userChara.GetField("hp").n).ToString();
			m_atk.text		= ((int)userChara.GetField("atk").n).ToString();

			// The bar ratio is exp over nExp. For example, exp 30 and nExp 120 give 0.25, a bar
			// width of 31 and the text "25%".
			double maxBar	= userChara.GetField("exp").n / userChara.GetField("nExp").n;
			m_expMeter.SetActive(true);
			if((int)userChara.GetField("exp").n == 0){
				m_expMeter.SetActive(false);
			}else if(userChara.GetField("nExp").n < 20 ){
				// When nExp is below 20 and exp is non-zero, the bar is fixed at 20% (width 25,
				// text "20%") whatever the real ratio is.
				maxBar = 20 * 0.01;	//20%まで満タン表示
			}

			m_expMeter.GetComponent<exSpriteBorder>().renderCamera = GameObject.Find("DetailCamera").camera;
			m_expMeter.GetComponent<exSpriteBorder>().width = (int)(125 * maxBar);
			m_expText.text = ((int)(maxBar * 100d)) + "%";

			//スキルの設定
			if (userChara.GetField ("skill")){
				JSONObject skill = userChara.GetField("skill");
				m_skillName.text = skill.GetField("nm").str + " Lv." + skill.GetField("lv").n;

				// The description wraps at 90% of its parent frame's width.
				float w = m_skillDesc.transform.parent.GetComponent<exSpriteBorder>().width * 0.9f;
				m_skillDesc.Init(w);
				m_skillDesc.SetText(skill.GetField("desc").str);

				//合体スキル表示
				m_skillGattaiName.text = string.Empty;
				m_CombineSkillID = 0;
				m_CombineSkillDesc = string.Empty;
				float skillWidth = 0;
				if (charaData.GetField("csk")) {
					JSONObject cSkill = charaData.GetField("csk");
					m_skillGattaiName.text = cSkill.GetField("nm").str;

					Bounds textBounds = m_skillGattaiName.renderer.bounds;
					Vector3 textSize = textBounds.size;
					skillWidth = textSize.x;

					m_CombineSkillID = (int)cSkill.GetField("id").n;
					m_CombineSkillDesc = cSkill.GetField("desc").str;
				}
				// The info button sits 50 units past the rendered end of the combine skill name;
				// with no csk the width is 0, so it sits 50 units from the empty label.
				m_gattaiInfoButton.transform.SetLocalPositionX(m_skillGattaiName.transform.localPosition.x + skillWidth + 50);

				//スキル効果範囲を表示
				string skillRange = skill.GetField("range").str;
				int effectId = (int)skill.GetField("effectId").n;
				int lv = (int)skill.GetField("lv").n;

				//今ついている範囲を全削除
				for (int i = 0, count = m_skillRangeImage.transform.childCount; i < count; i++){
					Destroy(m_skillRangeImage.transform.GetChild(i).gameObject);
				}//for

				//範囲のオブジェクトを取得して張り付け
				GameObject skillRangeObj = SkillManager.I.GetSkillRangeGameObject(skillRange, effectId, lv);
				skillRangeObj.transform.parent = m_skillRangeImage.transform;
				skillRangeObj.transform.localPosition = new Vector3(0,0,-1);
				skillRangeObj.layer = LayerMask.NameToLayer("Units");
			}

			//ロックアイの表示
			if (userChara.GetField ("locked").b) {
				m_lock.sprite = m_favIcons [1];
			} else {
				m_lock.sprite = m_favIcons [0];
			}
		
			//表示している☆の数から10の位を切り捨てて、State名を比較
			foreach (GameObject obj in m_rarityStars) {
				// Rarity divided by ten gives the star count. For example, r = 45 gives 4, so
				// stars named "1" to "4" are shown and "5" is hidden.
				if((int)charaData.GetField("r").n/10 >= int.Parse(obj.name)) {
					obj.SetActive(true);
				} else {
					obj.SetActive(false);
				}
			}
			
			//属性の設定
			m_unitType.sprite = m_unitIcons [(int)(charaData.GetField ("type").n) - 1];
			m_unitTypeText.sprite = m_unitTextIcons [(int)(charaData.GetField ("type").n) - 1];

			//パーティ設定の表示
			JSONObject _decks = ModelManager<UserDeckModelManager, UserDeckModel>.I.Json;

			// Counts every appearance of this character across the units of all decks; one or more
			// appearances turns on the party icon.
			int count2 = 0;
			foreach(JSONObject list in _decks.list)
			{
				count2 += list.GetField("units").list.ToArray().Where(j => (int)((JSONObject)j).GetField("ucId").n == m_userCharaId).Count();
			}

			if ( count2 >= 1 ) {
				m_partyIcon.SetActive(true);
			} else {
				m_partyIcon.SetActive(false);
			}

			//ボイスボタンの表示
			if ((int)charaData.GetField ("r").n >= 30) {
				m_voiceButton.SetActive (true);
			} else {
				m_voiceButton.SetActive (false);
			}

			//アニメーションフラグ初期化
			m_VoiceChangerFlag = false;

		}//showUserChara()

		/**
		 * ロックボタンタッチ
		 */
		public void OnTouchLockButton()
		{
			App.PlaySound("SELECT", 1);

			m_lock.animation.Stop();
			m_lock.animation.Play("TouchButton");

			// Builds a one-element list holding {ucId, lock}, where lock is the inverse of the
			// current state, and sends it serialised as the userLocks parameter.
			JSONOutStream data = new JSONOutStream();
			data.List();
			data.Start();
			data.Content("ucId", (int)userChara.GetField("id").n);
			data.Content("lock", !userChara.GetField ("locked").b);
			data.End();
			data.End();

			Hashtable hash = new Hashtable();
			hash.Add("userLocks", data.Serialize());

			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("chara/lock",
			    hash,
			    (JSONObject data_) =>
			    {
					UiController.GetInstance().NativeSceneManager.HideLoading();

					JSONObject userCharaData = data_.GetField("userCharas");
					
					// Rebuilds the cache in its existing order and replaces each entry whose id
					// appears in the reply. Entries missing from the reply are kept, and reply
					// entries not already cached are dropped. The redraw then shows the new lock
					// icon.
					JSONObject mergedUserChara = new JSONObject ();
					foreach (JSONObject userChar in ModelManager<UserCharaModelManager, UserCharaModel>.I.Json.list) {
						IEnumerable<object> searchJson = userCharaData.list.ToArray ().Where (j => (int)((JSONObject)j).GetField ("id").n == (int)(userChar.GetField ("id").n));
						int searchCount = searchJson.Count ();
						if (searchCount > 0) {
							JSONObject updatedUserChar = (JSONObject)searchJson.ElementAt (0);
							mergedUserChara.Add (updatedUserChar);
						} else {
							mergedUserChara.Add (userChar);
						}
					}
					ModelManager<UserCharaModelManager, UserCharaModel>.I.Json = mergedUserChara;
					showUserChara();
			    },
				(RequestError requestError_)=>
				{
				},
				null,
				()=>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
				}
			);
		}

		/**
		 * リーダー選択ボタンタッチ
		 */
		public void OnTouchSetLeaderButton()
		{
			Hashtable hash = new Hashtable();
			hash.Add ("ucId", m_userCharaId);

			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest
			(
				"user/leader-select",
				hash,

				// 成功時
				(JSONObject data) =>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
					// A reply carrying error or message only shows that text in a popup and stops.
					// Only a reply with neither field clears the indicator, refreshes the leader
					// images and moves back to the status screen.
					if (data.GetField("error") != null) {
						PopupDialog.I.OpenOk( data.GetField("error").str, (bType) => {
							switch(bType){ case PopupDialog.ButtonType.Ok: break; }
							} );
						return;
					}

					if (data.GetField("message") != null) {
						PopupDialog.I.OpenOk( data.GetField("message").str, (bType) => {
							switch(bType){ case PopupDialog.ButtonType.Ok: break; }
							} );
						return;
					}

					//非表示オブジェクトがアクティブになっていたら、非表示にする
					if (m_loadingIndicator != null && m_loadingIndicator.activeInHierarchy){
						m_loadingIndicator.SetActive(false);
					}


					Controller.UiController.UiHeader.MoveTouchLeader = false;
					Controller.MyStatusView.myStatusController.RefreshLeaderCharaImage();
					Controller.TopView.OnTouchStatusButton();
					Controller.UiController.RefreshHeaderLeaderCharaImage();
		},

				null,
				null,

				()=>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
				}
			);
		}

		/**
		 * ボイスボタンタッチ
		 */
		public void OnTouchVoiceButton() {
			m_voiceButton.animation.Stop();
			m_voiceButton.animation.Play ("TouchButton");

			// After a redraw, the first press plays the gacha voice and the next plays the
			// greeting, alternating after that.
			m_VoiceChangerFlag = !m_VoiceChangerFlag;

			//再生
			if (m_VoiceChangerFlag) {
				CharaManager.I.PlayCharaVoiceGacha(m_SelectCIID);
			} else {
				CharaManager.I.PlayCharaVoiceGreeting(m_SelectCIID);
			}

		}//OnTouchVoiceButton

		/**
		 * 合体スキルボタンタッチ
		 */
		public void OnTouchGattaiInfoButton() {

			App.PlaySound("SELECT", 1);

			m_gattaiInfoButton.animation.Stop();
			m_gattaiInfoButton.animation.Play("TouchButton");

			// Only one popup exists at a time; while it is open, further presses just replay the
			// button animation.
			if (m_gattaiInfoPopup == null){
				m_gattaiInfoPopup = GameObject.Instantiate(m_gattaiInfoPopupPrefab) as PopupGattaiInfo;
				// The popup camera is looked up by the child name "PopupCamera" under the popup
				// view transform.
				Camera popupCamera = UiController.GetInstance().PopupViewTrans.FindChild("PopupCamera").GetComponent<Camera>();

				m_gattaiInfoPopup.Init(m_CombineSkillID, m_CombineSkillDesc, popupCamera);
				m_gattaiInfoPopup.gameObject.transform.parent = Controller.UiController.PopupViewTrans;
				m_gattaiInfoPopup.gameObject.transform.localPosition = Vector3.zero;
				m_gattaiInfoPopup.Show();
			}
		}

	}
}
