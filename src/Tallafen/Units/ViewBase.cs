using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	/// <summary>
	/// View base.
	/// </summary>
	public class ViewBase<T> : MonoBehaviour
	{
		
		/// <summary>
		/// The event dispatcher.
		/// </summary>
		[SerializeField]
		protected EventDispatcher m_EventDispatcher;
		
		/// <summary>
		/// The controller.
		/// </summary>
		protected T m_Controller;
		
		/// <summary>
		/// The camera.
		/// </summary>
		protected Camera m_Camera;
		
		/// <summary>
		/// The event dispatcher.
		/// </summary>
		public EventDispatcher EventDispatcher
		{
			get
			{
				return m_EventDispatcher;
			}
		}
		
		/// <summary>
		/// The controller.
		/// </summary>
		public T Controller
		{
			get
			{
				return m_Controller;
			}
		}
		
		/// <summary>
		/// The camera.
		/// </summary>
		public Camera Camera
		{
			get
			{
				return m_Camera;
			}
		}
		
		/// <summary>
		/// Init the specified controller.
		/// </summary>
		public void Init(T controller)
		{
			m_Controller = controller;
			m_Camera = m_EventDispatcher.gameObject.GetComponent<Camera>();
			 // This version starts with the camera disabled, so the view stays hidden until Show
			 // is called.
			 m_Camera.enabled = false;
			// OnInit runs with the camera already disabled.
			OnInit();
		}
		
		/// <summary>
		/// Show an instance.
		/// </summary>
		public void Show()
		{
			// Enabling the camera comes before OnShow, so an override already sees the view as
			// visible.
			m_Camera.enabled = true;
			OnShow();
		}
		
		/// <summary>
		/// Hide an instance.
		/// </summary>
		public void Hide()
		{
			// Disabling the camera comes before OnHide, so an override already sees the view as
			// hidden.
			m_Camera.enabled = false;
			OnHide();
		}
		
		/// <summary>
		/// Raises the init event.
		/// </summary>
		protected virtual void OnInit()
		{
		}
		
		/// <summary>
		/// Raises the show event.
		/// </summary>
		public virtual void OnShow()
		{
		}
		
		/// <summary>
		/// Raises the hide event.
		/// </summary>
		public virtual void OnHide()
		{
		}
		
		/// <summary>
		/// Raises the touch back button event.
		/// </summary>
		public virtual void OnTouchBackButton()
		{
		}
		
		/// <summary>
		/// Raises the touch level up button event.
		/// </summary>
		public virtual void OnTouchLevelUpButton()
		{
		}
		
		/// <summary>
		/// Raises the touch compound button event.
		/// </summary>
		public virtual void OnTouchCompoButton()
		{
		}
	}
}
