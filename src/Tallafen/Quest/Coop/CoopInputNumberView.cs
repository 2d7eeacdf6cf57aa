/*
 * Screen for entering a room code. OnTouch_Key adds one character when given a non-empty parameter
 * and deletes the last one when given an empty one. Each character is copied into the sprite font
 * with the same index. The OK button is enabled only when the code is exactly m_MaxLength long.
 * OnOk joins the room with the code and then opens the socket. Only when both callbacks report
 * success does it set the room scene, register the room packet handlers and switch to the matching
 * room. On any failure it returns and the screen stays as it is.
 */
using UnityEngine;
using Tallafen.Coop;
using Tallafen.Common;

namespace Tallafen.Quest.Coop {
    public class CoopInputNumberView : MultiPlayViewBase {
        [SerializeField]
        Transform m_InputField;

        [SerializeField]
        GeneralButton m_OkButton;

        /// <summary>
        /// Collected from the input field's children in hierarchy order. Index i shows the i-th
        /// character, so at least m_MaxLength of them are needed.
        /// </summary>
        exSpriteFont[] m_CachedInputCodes;
        int m_MaxLength = 6;

        string m_Code = string.Empty;

        protected override void OnInit() {
            m_CachedInputCodes = m_InputField.GetComponentsInChildren<exSpriteFont>();

            gameObject.SetActive( false );
        }

        protected override void OnShow() {
            m_View.Controller.UiController.SetHeaderVisible( true );
            m_View.Controller.UiController.SetFooterVisible( false );
            m_View.Controller.UiController.SetTitle( Util.Translate( "QUEST_HEADER_MULTIPLAY_INPUT_NUMBER" ) );

            // Each Show starts with an empty code and blank, disabled characters. The button
            // refresh that follows therefore starts it disabled.
            m_Code = string.Empty;
            foreach( var t_code in m_CachedInputCodes ) {
                t_code.text = string.Empty;
                t_code.enabled = false;
            }

            gameObject.SetActive( true );
            ButtonEnable();
        }

        protected override void OnHide() {
            gameObject.SetActive( false );
        }

        public override void OnTouchBackButton() {
            m_View.Controller.MultiPlayView.ChangeState( MultiPlayView.State.COOP_RECRUITMENT );
        }

        void AddCode( string strNumber ) {
            // Input past m_MaxLength is dropped. For example, with "12345" the key "6" fills index
            // 5, and a seventh key does nothing.
            if( m_Code.Length < m_MaxLength ) {
                int t_idx = m_Code.Length;
                m_Code = m_Code + strNumber;
                var t_text = m_CachedInputCodes[t_idx];
                t_text.text = strNumber;
                t_text.enabled = true;
                ButtonEnable();
            }
        }

        void DeleteCode() {
            if( 0 < m_Code.Length ) {
                int t_idx = m_Code.Length - 1;
                // Remove(t_idx) cuts off the last character, so "123" becomes "12" and the font at
                // index 2 is cleared.
                m_Code = m_Code.Remove( t_idx );
                var t_text = m_CachedInputCodes[t_idx];
                t_text.text = string.Empty;
                t_text.enabled = false;
                ButtonEnable();
            }
        }

        void ButtonEnable() {
            // True enables the button as Positive, false as Disable.
            m_OkButton.SetEnable( m_Code.Length == m_MaxLength,
                                  GeneralButton.ButtonType.Positive,
                                  GeneralButton.ButtonType.Disable,
                                  false );
        }

        void OnTouch_Key( string param ) {
            if( !string.IsNullOrEmpty( param ) ) {
                AddCode( param );
            } else {
                DeleteCode();
            }
        }

        void OnOk() {
            // 入力されたIDでルームに参加していいか確認。
            var t_cm = CoopManager.I;
            // The socket connects only after the join succeeds, and the scene changes only after
            // both succeed.
            t_cm.JoinRoom( m_Code, delegate(bool joinResult) {

                if( joinResult == false ) {
                    return;
                }

                t_cm.ConnectSocket( delegate(bool connectResult) {

                    if (connectResult == false) {
                        return;
                    }

                    // シーン遷移を通知。
                    t_cm.SetCoopScene(CoopManager.COOP_SCENE.ROOM);

                    // ルーム参加時のイベント登録。
                    t_cm.RegisterRoomPacketRecieveAction();
                    // Runs last, after the scene is set and the room handlers are registered.
                    m_View.Controller.MultiPlayView.ChangeState( MultiPlayView.State.COOP_MATCHING_ROOM );                
                } );

            } );
        }
    }
}
