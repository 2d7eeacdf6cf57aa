/*
 * Base for each farm screen. A screen is shown or hidden by enabling or disabling the camera on
 * the same object as its event dispatcher, and subclasses react through the OnInit, OnShow and
 * OnHide hooks. Init must run before Show or Hide, since it stores the controller, finds that
 * camera and then calls OnInit.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    /// <summary>
    /// ViewBase.cs
    /// 各画面の基底クラス
    ///
    /// </summary>
    public class ViewBase : MonoBehaviour
    {
        [SerializeField]
        protected global::Tallafen.Common.EventDispatcher m_EventDispatcher;

        protected FarmController m_FarmController;

        protected Camera m_Camera;
        
        public global::Tallafen.Common.EventDispatcher EventDispatcher { get { return m_EventDispatcher; } }
        public FarmController FarmController { get { return m_FarmController; } }
        public Camera Camera { get { return m_Camera; } }

        public void Init(FarmController controller)
        {
            m_FarmController = controller;
            // The camera must sit on the same object as the assigned event dispatcher.
            m_Camera = m_EventDispatcher.gameObject.GetComponent<Camera>();
            OnInit();
        }

        public void Show()
        {
            m_Camera.enabled = true;
            OnShow();
        }

        public void Hide()
        {
            m_Camera.enabled = false;
            OnHide();   
        }

        protected virtual void OnInit()
        {
        }

        public virtual void OnShow()
        {
        }
        
        public virtual void OnHide()
        {
        }

        /// <summary>
        /// These defaults do nothing, so a screen that does not override them ignores the back
        /// button and forced scene changes.
        /// </summary>
        public virtual void OnTouchBackButton()
        {
        }

        public virtual void ForceChangeScene(FarmController.FarmState state)
        {
        }
    }
}
