/*
 * Runs a friend-search panel: the player types an invite code on a number pad, the server is asked
 * for the matching player, and a follow request can then be sent. Init must run first: it zeroes
 * the alpha of the panels, hides them, loads the player's own code and builds the status box
 * inside the detail panel. Show and Hide fade the panels in and out. m_currentListState records
 * whether the search panels or the detail panel is on screen, so Hide and the cancel button know
 * which ones to fade. A successful search fills the detail panel, and OnTouchApplyButton follows
 * using the stored searched code and the status box's user id.
 */
using UnityEngine;
using System.Collections;
using System;
using Tallafen.Common;

namespace Tallafen.Status
{
    public class FriendSearchView : MonoBehaviour
    {
         /// <summary>
         /// Code typed on the number pad. Cleared after every search result or error popup.
         /// </summary>
         private string m_inviteCode = string.Empty;

         // Code that found the player shown in the detail box; sent with the follow request.
         private string m_searchedInviteCode = string.Empty;

        /// <summary>
        /// SEARCH means the code-entry panels are on screen; DETAIL means the search-result panel
        /// is.
        /// </summary>
        public enum SearchState {
            SEARCH = 0,
            DETAIL = 1
        }
        private FriendTopView m_topView;
        private SearchState m_currentListState = SearchState.SEARCH;
        /// <summary>
        /// Read-only outside this class; only ShowSearchDetailBox, HideSearchDetailBox and Hide
        /// change the state.
        /// </summary>
        public SearchState searchState
        {
            get { return this.m_currentListState; }
        }
        [SerializeField] private TextMesh m_myInviteCode;
        [SerializeField] private TextMesh m_friendInviteCode;

        [SerializeField] private GameObject m_myBox;
        [SerializeField] private GameObject m_friendBox;
        [SerializeField] private GameObject m_searchDetailBox;
        [SerializeField] private TextMesh m_serachLabel;
        [SerializeField] private GameObject m_fade;
        [SerializeField] private UserStatusBox m_userStatusBoxPrefab;

        private UserStatusBox m_userStatusBox;

        [SerializeField] private GameObject m_followButton;
        [SerializeField] private GameObject m_cancelButton;

        [SerializeField] private GameObject m_cancelOKButton;
        [SerializeField] private GameObject m_inviteGuideText;
        [SerializeField] private GameObject m_inviteGuide;

        private bool m_showSearchDetailBoxFlg;
        //--------------------------------
        // method
        //--------------------------------

        public void Init(FriendTopView topview)
        {
            m_topView = topview;
            // Each panel is activated before its alpha is set because GetComponentsInChildren
            // skips inactive objects by default, so an inactive panel's renderers would keep their
            // old alpha.
            m_myBox.SetActive(true);
            m_friendBox.SetActive(true);
            m_searchDetailBox.SetActive(true);
            m_fade.SetActive(true);

            SetAlphaColor(m_myBox, 0f);
            SetAlphaColor(m_friendBox, 0f);
            SetAlphaColor(m_searchDetailBox, 0f);
            SetAlphaColor(m_fade, 0f);

            m_myBox.SetActive(false);
            m_friendBox.gameObject.SetActive(false);
            m_searchDetailBox.gameObject.SetActive(false);
            m_fade.gameObject.SetActive(false);

            // The own code shown here is what OnTouchOKButton compares against to reject searching
            // for yourself.
            MyExtModelManager.I.GetModel (delegate (JSONObject myExt) {
                m_myInviteCode.text = myExt.GetField("inviteCode").str;
                }, null, false);

            // Created once and parented under the detail box, so SetAlphaColor on the detail box
            // also fades the status box's renderers and text.
            this.m_userStatusBox = Instantiate(this.m_userStatusBoxPrefab) as UserStatusBox;
            this.m_userStatusBox.transform.parent = this.m_searchDetailBox.transform;
            this.m_userStatusBox.transform.localPosition = new Vector3(0, 100f, -1f);
                
        }

        public void Show ()
        {
            m_searchDetailBox.gameObject.SetActive (false);
            FadeInObject (this.m_myBox);
            FadeInObject (this.m_friendBox);
            FadeInObject (this.m_fade);

            // isInvited is read through ToString and int.TryParse; a failed parse leaves iValue at
            // 0. Only the value 1 changes the layout, moving FriendIdBox to x 0 and hiding both
            // invite guides, e.g. isInvited 1 → case 1, isInvited 0 or a missing field → nothing
            // changes.
            MyExtModelManager.I.GetModel (delegate (JSONObject myExt) {
                if(myExt.HasField("isInvited"))
                {
                    int iValue = 0;
                    int.TryParse(myExt.GetField("isInvited").ToString(), out iValue);
                    switch((UInt32)iValue){
                    case 1:
                        TransformWrapper.SetLocalPositionX(this.m_friendBox.transform.FindChild("FriendIdBox").transform, 0f);
                        this.m_inviteGuideText.SetActive(false);
                        this.m_inviteGuide.SetActive(false);
                        break;
                    }
                }
                }, null, false);
        }

        public void Hide ()
        {
            // Any open number pad is closed before the panels fade out.
            Keyboard.Destroy ();

            switch(m_currentListState)
            {
                case SearchState.SEARCH:
                    this.FadeOutObject (this.m_myBox);
                    this.FadeOutObject (this.m_friendBox);
                    this.FadeOutObject (this.m_fade);
                    break;
                case SearchState.DETAIL:
                    this.FadeOutObject (this.m_searchDetailBox);
                    this.FadeOutObject (this.m_fade);
                    break;
            }
            // Reset so the next Show and cancel start from the search panels whichever state was
            // faded out.
            m_currentListState = SearchState.SEARCH;
        }

        /// <summary>
        /// The pad opens with the code already on screen, and its callback writes the typed text to
        /// both the label and m_inviteCode, so the OK button always searches what is displayed.
        /// </summary>
        public void OnTouchFriendBox()
        {
            this.m_inviteCode = m_friendInviteCode.text;
            var openInfo = new Keyboard.OpenInfo ();
            openInfo.text = this.m_inviteCode;
            openInfo.keyboardType = TouchScreenKeyboardType.NumberPad;
            Keyboard.GetInstance().Open(openInfo, delegate(string inputText){
                m_friendInviteCode.text = inputText;
                m_inviteCode = inputText;
            });
        }

        private void ShowSearchDetailBox()
        {
            m_showSearchDetailBoxFlg = true;
            // State is switched before the fades start, so a cancel touched mid-fade already goes
            // back to the search panels.
            m_currentListState = SearchState.DETAIL;
            FadeOutObject (this.m_myBox);
            FadeOutObject (this.m_friendBox);
            FadeInObject (this.m_searchDetailBox);
        }

        public void HideSearchDetailBox()
        {
            m_showSearchDetailBoxFlg = false;
            m_currentListState = SearchState.SEARCH;
            FadeInObject (this.m_myBox);
            FadeInObject (this.m_friendBox);
            FadeOutObject (this.m_searchDetailBox);
        }

        /// <summary>
        /// Alpha is reset to 0 and the object activated before tweening from 0 to 1 over 0.25 s.
        /// iTween.Stop cancels any fade already running on the object, so an earlier fade-out
        /// cannot finish and deactivate it during this fade-in.
        /// </summary>
        private void FadeInObject (GameObject obj)
        {
            SetAlphaColor(obj, 0f);
            obj.SetActive(true);
            iTween.Stop (obj);
            iTween.ValueTo(obj, iTween.Hash (
                "from", 0f,
                "to", 1f,
                "time", 0.25f,
                "easetype", iTween.EaseType.easeOutQuad,
                "onstart", (Action)delegate() {                   
                },
                "onupdate", (Action<float>)delegate(float nowValue) {
                    // An object named Fade tops out at half opacity: nowValue 1 gives alpha 0.5,
                    // nowValue 0.4 gives 0.2.
                    if( obj.name == "Fade" )
                    {
                        SetAlphaColor(obj, nowValue/2f);
                    }
                    else
                    {
                        SetAlphaColor(obj, nowValue);
                    }
                },
                "oncomplete", (Action)delegate() {
                }
                ));
        }

        private void FadeOutObject (GameObject obj)
        {
            // The starting alpha matches where a fade-in ends (0.5 for Fade, 1 otherwise), so the
            // fade-out begins without a jump.
            if( obj.name == "Fade" )
            {
                SetAlphaColor(obj, 0.5f);
            }
            else
            {
                SetAlphaColor(obj, 1f);
            }
            // Activated so the tween runs even on an already hidden object; it is deactivated
            // again only when the tween completes.
            obj.SetActive(true);
            iTween.Stop (obj);
            iTween.ValueTo(obj, iTween.Hash (
                "from", 1f,
                "to", 0f,
                "time", 0.25f,
                "easetype", iTween.EaseType.easeOutQuad,
                "onstart", (Action)delegate() {
                },
                "onupdate", (Action<float>)delegate(float nowValue) {
                    if( obj.name == "Fade" )
                    {
                        SetAlphaColor(obj, nowValue/2f);
                    }
                    else
                    {
                        SetAlphaColor(obj, nowValue);
                    }
                },
                "oncomplete", (Action)delegate() {
                    obj.SetActive (false);
                }
                ));
        }

        public void OnTouchCancelButton()
        {
            // In SEARCH, cancel sends the top view back to TOP and hides this whole view; in
            // DETAIL, it only returns to the search panels.
            switch( m_currentListState )
            {
                case SearchState.SEARCH:
                    this.m_topView.currentListState = FriendTopView.TopState.TOP;
                    Hide ();
                    break;
                case SearchState.DETAIL:
                    HideSearchDetailBox ();
                    break;
            }
        }
        public void OnTouchOKButton()
        {
            // Compared case-insensitively, so "AB12" typed against own code "ab12" shows the
            // self-search popup and sends no request.
            if (m_myInviteCode.text.ToLower() == m_inviteCode.ToLower()) 
            {
                PopupDialog.I.OpenOk (Util.Translate("FRIEND_ERROR_SEARCH_MYSELF"), delegate(PopupDialog.ButtonType bType) {
                    m_friendInviteCode.text = string.Empty;
                    m_inviteCode = string.Empty;
                });
                return;
            }

            // The communicating indicator is cleared by HideLoading both in the response callback
            // and in the last callback passed to AjaxRequest.
            UiController.GetInstance().NativeSceneManager.ShowCommunicating();
            Hashtable query = new Hashtable();
            query.Add ("invite", m_inviteCode);
            HTTP.AjaxRequest("friend/search",
                             query,
                             delegate(JSONObject data) {
                UiController.GetInstance().NativeSceneManager.HideLoading ();

                // エラーの場合
                if( data.GetField("error") != null )
                {
                    PopupDialog.I.OpenOk (data.GetField("error").str, delegate(PopupDialog.ButtonType bType) {
                        m_friendInviteCode.text = string.Empty;
                        m_inviteCode = string.Empty;
                    });
                    return;
                }

                // メッセージの場合
                else if( data.GetField("message") != null )
                {
                    PopupDialog.I.OpenOk (data.GetField("message").str, delegate(PopupDialog.ButtonType bType) {
                        m_friendInviteCode.text = string.Empty;
                        m_inviteCode = string.Empty;
                    });
                    return;
                }
                
                // The friend object fills the status box, whose userInfo.userId is what
                // OnTouchApplyButton later sends.
                JSONObject friend = data.GetField("friend");
                m_userStatusBox.Init(friend);
                
                bool alreadyCheck = data.GetField("alreadyFriendFlg").b;
                
                // When alreadyFriendFlg is true, only the single OK-style cancel button is shown,
                // with the already-following label; otherwise follow and cancel are shown with the
                // found label.
                if ( alreadyCheck )
                {
                    this.m_followButton.SetActive(false);
                    this.m_cancelButton.SetActive(false);
                    this.m_cancelOKButton.SetActive(true);
                    this.m_serachLabel.text = "既にフォローしています";
                }
                else
                {
                    this.m_followButton.SetActive(true);
                    this.m_cancelButton.SetActive(true);
                    this.m_cancelOKButton.SetActive(false);
                    this.m_serachLabel.text = "見つかりました！";
                }
                // Taken from the query that was sent rather than m_inviteCode, so the stored code
                // is the one actually searched even if the pad edits m_inviteCode while the
                // request is in flight.
                m_searchedInviteCode = (string)query["invite"];
                ShowSearchDetailBox();
                // Cleared after the detail box opens; OnTouchApplyButton sends the searched code.
                m_friendInviteCode.text = string.Empty;
                m_inviteCode = string.Empty;
                             },
                             null,
                             null,
                             delegate() {
                UiController.GetInstance().NativeSceneManager.HideLoading ();
            });
        }

        /// <summary>
        /// Sends the found user's id, the code that found them and the device id; this must follow
        /// a successful search, since both the id and the code come from it.
        /// </summary>
        public void OnTouchApplyButton()
        {
            Hashtable query = new Hashtable ();
            query.Add ("id", m_userStatusBox.userInfo.userId);
            query.Add ("inviteCode", m_searchedInviteCode);
            query.Add ("uniqueId", NetworkNative.getUniqueDeviceId ());

            UiController.GetInstance ().NativeSceneManager.ShowCommunicating ();
            HTTP.AjaxRequest ("friend/follow",
            query,
            delegate(JSONObject data) {
                UiController.GetInstance().NativeSceneManager.HideLoading ();
                // エラーの場合
                if (data.GetField ("error") != null)
                {
                    PopupDialog.I.OpenOk (data.GetField ("error").str, delegate(PopupDialog.ButtonType bType) {
                        HideSearchDetailBox ();
                    });
                    return;
                }

                // メッセージの場合
                else if (data.GetField ("message") != null)
                {
                    PopupDialog.I.OpenOk (data.GetField ("message").str, delegate(PopupDialog.ButtonType bType) {
                        HideSearchDetailBox ();
                    });
                    return;
                }

                // On success, the follow list is re-initialised with followCount (a JSON number
                // cast to int), the top view goes to TOP, and the whole view is hidden. Hide runs
                // after HideSearchDetailBox has set the state to SEARCH, so it fades out the
                // search panels that HideSearchDetailBox just started fading in; iTween.Stop
                // cancels those fade-ins.
                PopupDialog.I.OpenOk (data.GetField ("success").str, delegate(PopupDialog.ButtonType bType) {
                    m_topView.followPeople.Init((int)data.GetField("followCount").n);
                    m_topView.currentListState = FriendTopView.TopState.TOP;
                    HideSearchDetailBox ();
                    Hide ();
                });
            },
            delegate(RequestError requestError) {
                HideSearchDetailBox ();
            },
            null,
            delegate() {
                UiController.GetInstance ().NativeSceneManager.HideLoading ();
            });
        }

        /// <summary>
        /// Replaces only the alpha and keeps each colour's RGB, on sprite renderers,
        /// exSpriteBorders and TextMeshes under the object. The root's own SpriteRenderer is set
        /// twice, since GetComponentsInChildren also returns components on the root.
        /// </summary>
        public void SetAlphaColor ( GameObject parentObject, float alpha )
        {
            SpriteRenderer parentRenderer = parentObject.transform.GetComponent<SpriteRenderer>();
            
            if( parentRenderer != null )
            {
                parentRenderer.color = new Color(parentRenderer.color.r , parentRenderer.color.g , parentRenderer.color.b , alpha);
            }
            
            SpriteRenderer[] childrenSpriteRenderer = parentObject.transform.GetComponentsInChildren<SpriteRenderer>();
            foreach( SpriteRenderer renderer in childrenSpriteRenderer )
            {
                renderer.color = new Color(renderer.color.r , renderer.color.g , renderer.color.b , alpha);
            }
            exSpriteBorder[] childrenBorder = parentObject.transform.GetComponentsInChildren<exSpriteBorder>();
            foreach( exSpriteBorder border in childrenBorder )
            {
                border.color = new Color(border.color.r , border.color.g , border.color.b , alpha);
            }
            TextMesh[] children = parentObject.transform.GetComponentsInChildren<TextMesh>();
            foreach( TextMesh mesh in children )
            {
                mesh.color = new Color(mesh.color.r , mesh.color.g , mesh.color.b , alpha);
            }
        }
    }
}
