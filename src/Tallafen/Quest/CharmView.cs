/*
 * Charm list view opened on top of another quest view. Show records the view to return to and a
 * close callback. OnHide hides the list and the camera, makes the recorded view the controller's
 * current view again, and then runs the callback. The back button closes the view through Hide.
 */
using System;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
    /// <summary>
    /// お札一覧: opened over the view that asked for it, and hands the screen back to that view
    /// when it closes.
    /// </summary>
    public class CharmView : ViewBase<QuestController>
    {
        [SerializeField] private CharmList m_CharmList;
        [SerializeField] private CharmNoneSelect m_CharmNoneSelect;

        private ViewBase<QuestController> m_PrevView;
        private Action m_OnClose;

        public CharmList charmList { get { return m_CharmList; } }

        public void Init(UiController uiController)
        {
            m_CharmList.Init(uiController, this);
            m_CharmNoneSelect.Init(this);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// onClose runs once the view has been closed again.
        /// </summary>
        public void Show(ViewBase<QuestController> prevView, Action onClose)
        {
            m_PrevView = prevView;
            m_OnClose = onClose;
            Show();
        }

        public override void OnShow()
        {
            gameObject.SetActive(true);
            if (m_Camera != null) m_Camera.gameObject.SetActive(true);
            m_CharmList.Show();
        }

        public override void OnHide()
        {
            m_CharmList.Hide();
            if (m_Camera != null) m_Camera.gameObject.SetActive(false);
            gameObject.SetActive(false);

            // Both fields are cleared as they are used, so a later Hide without a new Show
            // restores nothing and calls nothing.
            if (m_PrevView != null)
            {
                Controller.CurrentView = m_PrevView;
                m_PrevView = null;
            }
            if (m_OnClose != null)
            {
                // The field is cleared before the call, so a callback that reopens this view with
                // a new onClose keeps that new callback.
                Action onClose = m_OnClose;
                m_OnClose = null;
                onClose();
            }
        }

        public override void OnTouchBackButton()
        {
            Hide();
        }
    }
}
