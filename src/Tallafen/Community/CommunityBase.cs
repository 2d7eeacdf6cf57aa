/*
 * Base for community screens. Init stores the controller, initializes the serialized camera and
 * takes the EventDispatcher from the camera's GameObject before calling OnInit, so overrides see
 * all three set.
 */
using UnityEngine;
using Tallafen.Community;
using Tallafen.Common;

namespace Tallafen.Community
{
	public class CommunityBase : MonoBehaviour 
	{
		protected CommunityController m_communtiyController;

		[SerializeField] protected CommunityCameraBase m_Camera;

		protected EventDispatcher m_EventDispatcher;


		public CommunityController controller
		{
			get { return m_communtiyController; }
		}

		public CommunityCameraBase Camera
		{
			get { return m_Camera; }
		}

		public EventDispatcher EventDispatcher
		{
			get { return m_EventDispatcher; }
		}

		public void Init(CommunityController controller)
		{
			this.m_communtiyController = controller;
			m_Camera.Init();
			m_EventDispatcher = m_Camera.GetComponent<EventDispatcher>();
			OnInit();
		}

		public virtual void Reset() {}

		protected virtual void OnInit() {}
	}

}
