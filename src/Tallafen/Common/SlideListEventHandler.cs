/*
 * A list item that, once the base listener accepts a touch as a tap, calls SendMessage on the set
 * controller with the method name m_fn, passing itself. The receiver can then read param and
 * target, which Start sets to this item's GameObject.
 */
using UnityEngine;

namespace Tallafen.Common
{
	public class SlideListEventHandler : SlideListEventListener
	{

		[SerializeField]protected GameObject m_controller;
		[SerializeField]protected string m_fn;
		[SerializeField]protected string m_param;
		protected GameObject m_target;

		public GameObject controller {
			set { m_controller = value; }
		}

		public string fn {
			get { return m_fn; }
			set { m_fn = value; }
		}

		public string param {
			get { return m_param; }
			set { m_param = value; }
		}

		public GameObject target {
			get { return m_target; }
		}

		void Start () {
			m_target = gameObject;
		}
		
		protected override void OnSelect()
		{
			// m_controller must be set, in the inspector or through controller, before any
			// selection.
			m_controller.SendMessage(m_fn, this);
		}
	}
}
