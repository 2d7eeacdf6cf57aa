/*
 * Confirmation popup for following a helper user. Init copies the helper's JSON into a FriendInfo,
 * shows it on a freshly instantiated FriendSelectButton, and shows the fade background and the
 * sliding frame. The OK handler sends friend/follow with the helper id, hides the popup and opens
 * a result dialog; m_callback runs once that dialog's Ok is pressed. Cancel hides the popup and
 * hands m_callback to the frame's Hide. m_okButtonFlg blocks repeated sends until a reply path
 * clears it.
 */
using UnityEngine;
using System;
using System.Collections;
using Tallafen.Common;
using Tallafen.Quest;

namespace Tallafen.Battle
{
	public class FollowConfirm : MonoBehaviour
	{
		[SerializeField]
		private Transform m_helpUserBox;		// 助っ人ユーザー格納用フレーム
		[SerializeField]
		private FriendSelectButton m_friendSelectButtonPrefab;	// フレンド選択ボタン

		private FriendSelectButton m_friendSelectButton;		// フレンド選択ボタンのインスタンス

		private System.Action m_callback;

		private SlideListItemBaseNonCollider	m_FadeItem;				// slideリスト用
		private SlideListItemBaseNonCollider	m_SlideItem;			// slideリスト用

		private bool m_okButtonFlg = false;

		// サーバに返す助っ人ユーザー情報
		private QuestController.FriendInfo m_FriendInfo = new QuestController.FriendInfo();

		public void Init(JSONObject helpUser , System.Action callback)
		{
			m_callback = callback;

			m_friendSelectButton = Instantiate(m_friendSelectButtonPrefab) as FriendSelectButton;
			m_friendSelectButton.transform.parent = m_helpUserBox;
			// Parked far off-screen. It is moved to the origin only when Fade or Frame below has a
			// SlideListItemBaseNonCollider; otherwise it stays here.
			m_friendSelectButton.transform.localPosition = new Vector3(10000f, 10000f, 0f);

			// 格納
			m_FriendInfo.id 				= Convert.ToInt32(helpUser.GetField("id").n);
			m_FriendInfo.name				= helpUser.GetField("nm").str;
			m_FriendInfo.level 				= Convert.ToInt32(helpUser.GetField("lv").n);
			m_FriendInfo.apl 				= helpUser.GetField("apl").str;
			// unitLevel is optional. When it is absent, the field keeps whatever the new
			// FriendInfo already holds.
			if(helpUser.HasField("unitLevel"))
			{
				m_FriendInfo.unitLevel 		= (int)helpUser.GetField("unitLevel").i;
			}
			m_FriendInfo.leaderCharaName	= helpUser.GetField("lCN").str;
			m_FriendInfo.leaderCharaId		= Convert.ToInt32(helpUser.GetField("lCI").n);
			// The nested userChara object supplies level, hp, atk and sLv, and contains the chara
			// and skill objects read below.
			JSONObject userChara 			= helpUser.GetField("userChara");
			m_FriendInfo.charaLv 			= (int)userChara.GetField("lv").i;
			m_FriendInfo.hp 				= (int)userChara.GetField("hp").i;
			m_FriendInfo.atk 				= (int)userChara.GetField("atk").i;
			JSONObject chara 				= userChara.GetField("chara");
			m_FriendInfo.type 				= (int)chara.GetField("type").i;
			m_FriendInfo.rarity 			= (int)chara.GetField("r").i;
			m_FriendInfo.melv	 			= (int)chara.GetField("mel").i;
			m_FriendInfo.leaderCharaImageId = (int)chara.GetField("cIId").i;
			JSONObject skill				= userChara.GetField("skill");
			m_FriendInfo.skillName			= skill.GetField("nm").str;
			m_FriendInfo.skillLv			= (int)userChara.GetField("sLv").i;
			m_FriendInfo.isFriend			= false;
			m_FriendInfo.isMutual			= false;
			// Stays empty unless chara carries a "csk" object, whose "nm" becomes the name.
			m_FriendInfo.skillGattaiName	= string.Empty;
			if( chara.HasField("csk") ) {
				m_FriendInfo.skillGattaiName	= chara.GetField("csk").GetField("nm").str;
			}
			
			m_friendSelectButton.Show(m_FriendInfo, false);
			
			// Moves the whole button hierarchy onto the HomeUI layer.
			Util.ChangeLayersRecursively(m_friendSelectButton.transform, "HomeUI");
			
			// 背景フレーム枠
			var frameFade = gameObject.transform.FindChild("Fade").gameObject;
			m_FadeItem = frameFade.GetComponent<SlideListItemBaseNonCollider>();
			// The fade is set up only when Fade has both the slide component and an
			// exSpriteBorder. The border's current alpha is passed as the last Init argument.
			if( m_FadeItem ) {
				var spriteBorder = frameFade.GetComponent<exSpriteBorder>();
				if(spriteBorder) {
					Color tmpCol = spriteBorder.color;
					m_FadeItem.Init(null, m_FadeItem.gameObject.transform.localPosition, 1, false, false, tmpCol.a);
					m_friendSelectButton.transform.localPosition = Vector3.zero ;
					m_FadeItem.Show(true);
				}
			}
			
			// ポップアップ枠
			var frame = gameObject.transform.FindChild("Frame").gameObject;
			m_SlideItem = frame.GetComponent<SlideListItemBaseNonCollider>();
			if( m_SlideItem ) {
				m_SlideItem.Init(null, m_SlideItem.transform.localPosition, 1, false, true, 1f);
				m_friendSelectButton.transform.localPosition = Vector3.zero ;
				m_SlideItem.Show(true);
			}

			// The shown button no longer receives 2D collider hits, so it is display-only inside
			// this popup.
			m_friendSelectButton.GetComponent<BoxCollider2D>().enabled = false;
		}

		// 閉じるボタンを押した時
		public void OnTouchOkButton()
		{
			// Ignores taps while a request is outstanding. Every completion path below resets the
			// flag.
			if( m_okButtonFlg ) {
				return ;
			}
			m_okButtonFlg = true;

			System.Collections.Hashtable param = new System.Collections.Hashtable();
			param.Add("id", m_FriendInfo.id);
			HTTP.AjaxRequest("friend/follow", param,
			(JSONObject data)=>
			{
				m_FadeItem.Hide(true);
				m_SlideItem.Hide(true);
				m_friendSelectButton.HideGolem();
				// "error" is checked before "message"; the translated success text is used only
				// when neither key exists. The flag is reset and m_callback runs only for the Ok
				// button type.
				if (data.GetField( "error" ) != null) {
					PopupDialog.I.OpenOk(data.GetField("error").str,
					(PopupDialog.ButtonType bType) =>
					{
						switch( bType ) {
							case PopupDialog.ButtonType.Ok					: {
								m_okButtonFlg = false;
								m_callback();
								break;
							}
						}
					}
					);
				}
				else if (data.GetField( "message" ) != null) {
					PopupDialog.I.OpenOk(data.GetField("message").str,
					(PopupDialog.ButtonType bType) =>
					{
						switch( bType ) {
							case PopupDialog.ButtonType.Ok					: {
								m_okButtonFlg = false;
								m_callback();
								break;
							}
						}
					}
					);
				}
				else {
					PopupDialog.I.OpenOk( Util.Translate("FRIEND_FOLLOW_SUCCESS"),
					(PopupDialog.ButtonType bType) =>
					{
						switch( bType ) {
							case PopupDialog.ButtonType.Ok					: {
								m_okButtonFlg = false;
								m_callback();
								break;
							}
						}
					}
					);
				}
			},
			(RequestError requestError)=>
			{
				// On a request failure no dialog is shown and the popup is not hidden here. The
				// flag is reset and m_callback runs at once.
				m_okButtonFlg = false;
				m_callback();
				return;
			}
			);
		}

		// 取消ボタン
		public void OnTouchCancelButton()
		{
			m_FadeItem.Hide(true);
			// m_callback is passed into the frame's Hide instead of being called directly.
			m_SlideItem.Hide(true,()=>
			{
				m_callback();
			});
			m_friendSelectButton.HideGolem();
		}
	}
}
