/*
 * Shows whether the user's charm is active by switching between two circle objects, using state
 * fetched from the server. Init stores the view, requests charm/get-user-charm and hides the
 * button, and Show and Hide toggle it. The response sets m_IsActive and the expiry time. Update
 * switches the display to inactive once the controller's server time passes that expiry. Pressing
 * plays the default animation, and CallBackAnimation opens the charm view, passing a callback that
 * re-fetches the state.
 */
using System;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
    public class CharmShowButton : QuestObjectBase, IQuestButton
    {

        [SerializeField]
        private GameObject m_ActiveCircle;
        [SerializeField]
        private GameObject m_NonActiveCircle;
        
        /// <summary>
        /// Tick 0 is earlier than any server time, so an active state with no endTime received is
        /// turned off on the next Update.
        /// </summary>
        private DateTime endTime = new DateTime(0);         //  期限切れのデフォルト日時

        private bool m_IsActive;
        public ViewBase<QuestController> m_View;

        static Action<PopupDialog.ButtonType> dlr;
        static Action<PopupDialog.ButtonType> dls;

#region publics
		/// <summary>
		/// カスタムの初期化をする
		/// </summary>
		public void Init( ViewBase<QuestController> view )
		{
            m_View = view;
            base.Init( view );

            // The active flag and the circles change only inside the response callback.
            GetUserActive();
            //非表示にしておく
            gameObject.SetActive( false );
        }
#endregion

#region callbacks
        protected override void OnSelect()
        {
            if ( !animation.IsPlaying( ButtonAnimationName.Default.ToString() ) )
            {
                App.PlaySound("SELECT", 1f, false);
                animation.Play( ButtonAnimationName.Default.ToString() );
            }
        }
#endregion


        /// <summary>
        /// ボタンオブジェクト（円）の表示を切り替えます
        /// ボタンオブジェクト（四角）は切り替わりません
        /// </summary>
        public void changeState()
        {
            // Exactly one of the two circles is shown, following m_IsActive.
            m_ActiveCircle.SetActive( m_IsActive );
            m_NonActiveCircle.SetActive( !m_IsActive );
        }


        /// <summary>
        /// 表示する
        /// </summary>
        public void Show()
        {
            gameObject.SetActive( true );
        }


        /// <summary>
        /// 非表示にする
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive( false );
        }


        /// <summary>
        /// 現在ユーザーが身に纏っている呪符を取得する
        /// </summary>
        private void GetUserActive()
        {
            HTTP.AjaxRequest( "charm/get-user-charm", null, ( JSONObject json ) =>
            {
                // エラー取得ガード
                if ( json.GetField( "error" ) != null )
                {
                    // An "error" field shows a popup and returns, leaving the previous state and
                    // circles unchanged; a "message" field below is handled the same way.
                    PopupDialog.I.OpenOk ( json.GetField( "error" ).str, ( PopupDialog.ButtonType bType ) => {
            return;});

                    return;
                }

                if ( json.GetField( "message" ) != null )
                {
                    PopupDialog.I.OpenOk ( json.GetField( "message" ).str, ( PopupDialog.ButtonType bType ) => {
            return;});

                    return;
                }

                // An "isActive" field is expected whenever neither error nor message is present.
                m_IsActive = json.GetField( "isActive" ).b;

                if ( json.HasField( "endTime" ) )
                {
                    // endTime is replaced only when the field is present; DateTime.Parse throws a
                    // FormatException on text it cannot parse.
                    endTime = DateTime.Parse( json.GetField( "endTime" ).str );
                }

                changeState();
            }, null, null, null );

        }


        /// <summary>
        /// あるボタンを押したときに発動する
        /// </summary>
        public void CallBackAnimation()
        {
            m_View.Controller.CurrentView = m_View.Controller.CharmView;
            m_View.Controller.CharmView.Show( m_View, () =>
            {
                GetUserActive();
            });
        }

        public override void Update()
        {
            base.Update();
            
            // 期限切れになったら表示を切り替える
            if( m_IsActive )
            {
                // While the charm is active, every frame compares the controller's ServerNow with
                // endTime; once it flips, m_IsActive is false and the check stops.
                DateTime serverTime = m_View.Controller.UiController.ServerNow;
                if( serverTime > endTime )
                {
                    //  お札の契約期限切れ処理呼び出し
                    m_IsActive = false;
                    changeState();

                }
            }
        }

	}
}
