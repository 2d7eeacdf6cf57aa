/*
 * Base class for opening views. Init stores the opening controller and caches the camera on the
 * event dispatcher's object. Show and Hide switch that camera on or off, then call overridable
 * hooks. Init must run before Show or Hide, because both use the cached camera.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Opening
{
	public class ViewBase : MonoBehaviour
	{
		#region メンバ変数
		[SerializeField] protected EventDispatcher m_eventDispatcher;
		
		protected Camera m_camera;
		
		#endregion
		
		public EventDispatcher EventDispatcher
		{
			get
			{
				return m_eventDispatcher;
			}
		}
		
		public OpeningController OpeningController { get; protected set; }

		#region イベント受付
		public void Init( OpeningController controller )
		{
			this.OpeningController = controller;
			
			// カメラを先に取得しておく
			m_camera = m_eventDispatcher.gameObject.GetComponent<Camera>();
			
			OnInit();
		}
		
		public void Show()
		{
			// ビューを表示する
			m_camera.enabled = true;
			
			OnShow();
		}
		
		public void Hide()
		{
			// ビューを非表示にする
			m_camera.enabled = false;
			
			OnHide();
		}
		
		protected virtual void OnInit(){}
		public virtual void OnShow(){}
		public virtual void OnHide(){}
		#endregion
	}
}
