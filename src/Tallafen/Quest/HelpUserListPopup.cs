/*
 * Fetches the list of helper users for a stage from the server and builds a scrollable column of
 * FriendSelectButton entries from it. Init must run first: it stores the view and registers the
 * popup as a slide receiver, so OnMove forwards vertical drags to the SlideFrame. Show posts the
 * request, then either hands control to the web-view callback or parses each helper, places a
 * button for it and queues the leaders' character images for bundle loading. OnDestory undoes the
 * display and unregisters the receiver, and the button list is only emptied there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using exCSV;
using Tallafen.Common;
using Tallafen.Battle;


namespace Tallafen.Quest
{
	public class HelpUserListPopup : MonoBehaviour, ISlideEventReceiver
	{
		[SerializeField]
		private Prefab m_prefab;
		[SerializeField]
		private Transform m_HelpUserWrap;
		[SerializeField]
		private SlideFrame m_SlideFrame;
		[SerializeField]
		private SpriteRenderer m_Bg;
		private ViewBase<QuestController> m_View;
		[SerializeField]
		private UnitModelGenerator m_UnitModelGenerator;
		private List<FriendSelectButton> m_HelpUserSelectButtons = new List<FriendSelectButton>();


		/// <summary>
		/// Leaves the slide frame at zero, disabled and hidden until a response arrives with enough
		/// entries to scroll.
		/// </summary>
		public void Init( ViewBase<QuestController> view )
		{
			m_SlideFrame.Init( 0f );
			m_SlideFrame.SetEnable( false );
			m_SlideFrame.gameObject.SetActive( false );
			m_View = view;
			m_View.Controller.UiController.AddSlideEventReceiver( this );
		}

		/// <summary>
		/// Zeroes only the background alpha and keeps its RGB, then runs Show with no callback and
		/// no stage, so the request carries no parameters.
		/// </summary>
		public void ShowBgNone()
		{
			m_Bg.color = new Color( m_Bg.color.r, m_Bg.color.g, m_Bg.color.b, 0 );
			Show();
		}

		/// <summary>
		/// With a null stageInfo the request is sent empty and categoryId is ignored; a categoryId
		/// of zero is also left out of the request.
		/// </summary>
		public void Show( Action popupWebViewCallback = null, QuestController.StageInfo stageInfo = null, int categoryId = 0 )
		{
			// The communicating indicator is taken down through HideLoading in both the success
			// callback and the error delegate passed last.
			m_View.Controller.UiController.NativeSceneManager.ShowCommunicating();

			Hashtable ht = new Hashtable();
			if( stageInfo != null )
			{
				if( categoryId != 0 )
				{
					ht.Add("categoryId", categoryId);
				}
				ht.Add("chapterId", stageInfo.chapterId);
				ht.Add("storyId", stageInfo.storyId);
				ht.Add("stageId", stageInfo.stageId);
				ht.Add("level", stageInfo.level);
			}

			HTTP.AjaxRequest("quest/stage-helpuser-list", ht, (JSONObject data) => {

				m_View.Controller.UiController.NativeSceneManager.HideLoading();

				// A popupWebView field in the response ends processing here: no buttons are built
				// and the slide frame is left as it was.
				if( data.HasField( "popupWebView" ) )
				{
					if( popupWebViewCallback != null )
					{
						popupWebViewCallback.Invoke();
					}

					return;
				}

				m_SlideFrame.ResetPosition();

				float slideRange = 0;
				int helpUserCount = data.GetField( "helpUsers" ).list.Count;
				// The range grows by 220 for each helper past four: 4 helpers give (4-4)*220+80 =
				// 80 and 5 give 300, while three or fewer leave 0, which disables sliding.
				if( helpUserCount > 3 )
				{
					slideRange = (( helpUserCount -4) * 220) +80;
				}

				if( slideRange > 0 )
				{
					m_SlideFrame.SetEnable( true );
				}
				else
				{
					m_SlideFrame.SetEnable( false );
				}

				m_SlideFrame.SetSlideRange( slideRange );
				m_SlideFrame.gameObject.SetActive( true );

				int index = 0;

				// Entries without an "id" field are skipped and do not advance index, so placed
				// buttons stay contiguous, though helpUserCount above still counts those entries.
				foreach ( JSONObject obj in data.GetField( "helpUsers" ).list )
				{
					QuestController.FriendInfo helpUserInfo = new QuestController.FriendInfo();


					if ( obj.HasField( "id" ) )
					{
						helpUserInfo.id = System.Convert.ToInt32( obj.GetField( "id" ).n );
						helpUserInfo.name = obj.GetField( "nm" ).str;
						helpUserInfo.level = System.Convert.ToInt32( obj.GetField( "lv" ).n );
						helpUserInfo.apl = obj.GetField( "apl" ).str;
						// unitLevel is optional; when it is absent the field keeps whatever
						// FriendInfo starts it at.
						if( obj.HasField( "unitLevel" ) )
						{
							helpUserInfo.unitLevel = obj.GetField( "unitLevel" ).i;
						}
						helpUserInfo.leaderCharaName = obj.GetField( "lCN" ).str;
						helpUserInfo.leaderCharaId = System.Convert.ToInt32( obj.GetField( "lCI" ).n );

						JSONObject userCharaObj = obj.GetField( "userChara" );
						helpUserInfo.charaLv = userCharaObj.GetField( "lv" ).i;
						helpUserInfo.hp = userCharaObj.GetField( "hp" ).i;
						helpUserInfo.atk = userCharaObj.GetField( "atk" ).i;
						helpUserInfo.evo = userCharaObj.GetField( "evo" ).i;

						JSONObject charaObj = userCharaObj.GetField( "chara" );
						helpUserInfo.type = charaObj.GetField( "type" ).i;
						helpUserInfo.rarity = charaObj.GetField( "r" ).i;
						helpUserInfo.leaderCharaImageId = charaObj.GetField( "cIId" ).i;
						helpUserInfo.melv = charaObj.GetField( "mel" ).i;

						JSONObject skillObj = userCharaObj.GetField( "skill" );
						helpUserInfo.skillName = skillObj.GetField( "nm" ).str;
						// The skill level is read from userChara, not from the skill object.
						helpUserInfo.skillLv = userCharaObj.GetField( "sLv" ).i;

						helpUserInfo.isFriend = obj.GetField( "friendFlg" ).b;
						helpUserInfo.isMutual = obj.GetField( "mutualFlg" ).b;

						// Starts empty so entries whose chara has no "csk" still carry a non-null
						// name.
						helpUserInfo.skillGattaiName = string.Empty;
						if( charaObj.HasField( "csk" ) )
						{
							helpUserInfo.skillGattaiName = charaObj.GetField( "csk" ).GetField( "nm" ).str;
						}

						// Each button is parented under m_HelpUserWrap and stacked 220 units apart
						// from y -100: index 0 sits at -100 and index 1 at -320.
						FriendSelectButton friendSelectButton = Instantiate( m_prefab.helpUserSelectButton, Vector3.zero, Quaternion.Euler( 0,0,0 ) ) as FriendSelectButton;
						friendSelectButton.transform.parent = m_HelpUserWrap;
						friendSelectButton.transform.localPosition = Vector3.zero;
						//y座標
						TransformWrapper.SetLocalPositionY( friendSelectButton.transform, index * -220+-100 );

						friendSelectButton.Init( m_View );
						friendSelectButton.Show( helpUserInfo, true );
						m_HelpUserSelectButtons.Add( friendSelectButton );

						index++;
					}
				}

				// When no button was built, an OK dialog reports that no helpers were found, and
				// closing it runs OnDestory to tear the popup down.
				if( m_HelpUserSelectButtons.Count==0 )
				{
					PopupBase<PopupDialog>.I.OpenOk( "助っ人が見つかりませんでした", ( PopupDialog.ButtonType type ) =>
					{
						OnDestory();
					} );
				}
				else
				{
					// Collects one character-image asset key per button from its leader image id,
					// so the bundles are resolved and loaded without showing the loading screen,
					// and OnComplete receives the result.
					List<AstKv> charaImageKvs = new List<AstKv>();
					foreach( FriendSelectButton friendSelectButton in m_HelpUserSelectButtons )
					{
						charaImageKvs.Add( AstHelper.Create( Ast.Characters , friendSelectButton.FriendInfo.leaderCharaImageId) );
					}
					List<BundleInfo> bundleInfoList = new List<BundleInfo>();
					BundleInfoUtil.CreateBundleInfos( charaImageKvs, delegate( List<BundleInfo> bundlesInfos )
					{
						bundleInfoList = bundlesInfos;
						AssetBundleLoadingScreen.GetInstance().NotShowByBundleInfos( bundleInfoList, OnComplete );
					} );
				}

			}, null, null,
			delegate()
			{
				m_View.Controller.UiController.NativeSceneManager.HideLoading();
			} );
		}


		/// <summary>
		/// Hands the load result and error to the loading screen with a callback that does nothing
		/// further.
		/// </summary>
		private void OnComplete( bool result, string error )
		{
			AssetBundleLoadingScreen.GetInstance().OnComplete( result, error, delegate()
			{
				return;
			} );
		}


		/// <summary>
		/// Destroys every button and clears the list so a later Show starts from none, then removes
		/// the slide receiver registered in Init.
		/// </summary>
		public void OnDestory()
		{
			m_SlideFrame.SetEnable( false );
			m_SlideFrame.gameObject.SetActive( false );


			m_HelpUserSelectButtons.ForEach(( obj ) =>
			{
				GameObject.DestroyObject( obj.gameObject );
			} );
			m_HelpUserSelectButtons.Clear();
			m_View.Controller.UiController.RemoveSlideEventReceiver( this );
		}


		#region ISlideEventReceiver
		/// <summary>
		/// Only the vertical component of the drag moves the list.
		/// </summary>
		public void OnMove( Vector2 move )
		{
			m_SlideFrame.Move( move.y );
		}


		public UnityEngine.Object GetObject()
		{
			return this;
		}
		#endregion ISlideEventReceiver


		[Serializable]
		private class Prefab
		{
			public FriendSelectButton helpUserSelectButton;
		}
	}
}
