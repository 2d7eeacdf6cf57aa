/*
 * Base for quest views. Init places the view at a serialized position, stores the controller,
 * takes the camera from the event dispatcher's GameObject and only then calls OnInit, so
 * subclasses can rely on Controller and m_Camera there. Show and Hide only forward to the virtual
 * OnShow and OnHide hooks.
 */
using UnityEngine;

namespace Tallafen.Quest
{
    // ビューのベース
    public class ViewBase<T> : MonoBehaviour
    {
        [SerializeField] protected Common.EventDispatcher m_EventDispatcher;

        [SerializeField] Vector3 pos;

        // パラメータ
        protected T m_Controller;
        protected Camera m_Camera;

        public Common.EventDispatcher EventDispatcher
        {
            get { return m_EventDispatcher; }
        }

        // コントローラー
        public T Controller
        {
            get { return m_Controller; }
        }

        // 初期化
        public void Init(T controller)
        {
            // The position is set in world space from the inspector field pos, not relative to the
            // parent.
            transform.position = pos;
            m_Controller = controller;
            // カメラ取得
            m_Camera = m_EventDispatcher.gameObject.GetComponent<Camera>();
            // 子クラスのメソッドをコール
            OnInit();
        }

        // 描画
        public void Show()
        {
            OnShow();
        }

        // 非描画
        public void Hide()
        {
            OnHide();
        }

        // ビュー初期化
        protected virtual void OnInit()
        {
        }

        // ビュー描画
        public virtual void OnShow()
        {
        }

        // 非描画
        public virtual void OnHide()
        {
        }

        public virtual void OnTouchBackButton()
        {
        }
    }
}
