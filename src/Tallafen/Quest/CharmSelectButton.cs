/*
 * Shows a button that opens the charm view. Init stores the view and shows the New marker when the
 * controller's IsOpenCharmNewIcon is set. Selecting it plays a page sound, makes CharmView the
 * controller's current view and shows it with no callback. CallBackAnimation does nothing.
 */
using UnityEngine;

namespace Tallafen.Quest
{
    public class CharmSelectButton : QuestObjectBase,IQuestButton
    {
        [SerializeField]
        GameObject m_New;
        
        ViewBase<QuestController> m_View;

#region publics
        /// <summary>
        /// カスタムの初期化をする
        /// </summary>
        public void Init( ViewBase<QuestController> view )
        {
            // OnSelect uses this stored view, so Init must run before the first tap.
            m_View = view;

            m_New.SetActive( view.Controller.IsOpenCharmNewIcon );
        }
#endregion

#region callbacks
        protected override void OnSelect()
        {
            App.PlaySound( "PAGE", 1f, false );
            m_View.Controller.CurrentView = m_View.Controller.CharmView;
            m_View.Controller.CharmView.Show( m_View, null );
        }
#endregion

        /// <summary>
        /// あるボタンを押したときに発動する
        /// </summary>
        public void CallBackAnimation()
        {
        }

	}
}
