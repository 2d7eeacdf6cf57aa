/*
 * Stretches an arrow sprite and slides a finger along it in proportion to m_Rate. Init must run
 * first, because it finds the "SwipeArrow" and "Finger" children, sets the arrow's render camera
 * and stores the full travel width.
 */
using UnityEngine;

namespace Tallafen.Common
{
	public class SwipeEffect : MonoBehaviour 
	{
		// フリック兼タッチポイントへ移動する演出スクリプト
		public float m_Rate;
		
		private float m_BeforeRate;
		private float m_Width;
		private exSpriteBorder m_Arrow;
		private Transform m_FingerTrans;

		private readonly float DEFAULT_POS_X = 50f;
		private readonly float DEFAULT_WIDTH = 100f;

		public void Init(Camera camera, float width)
		{
			m_Width = width;
			m_Arrow = transform.FindChild("SwipeArrow").GetComponent<exSpriteBorder>();
			m_Arrow.renderCamera = camera;
			
			m_FingerTrans = transform.FindChild("Finger");
			
			m_Rate = 0f;
			m_BeforeRate = 0f;
		}

		private void Update()
		{
			// Does nothing unless m_Rate has changed. For example, rate 0.5 with width 300 gives
			// an arrow width of 250 and a finger x of 200.
			if (m_Rate == m_BeforeRate)
				return;

			m_Arrow.width = DEFAULT_WIDTH + m_Rate * m_Width;
			m_FingerTrans.localPosition = new Vector3(DEFAULT_POS_X+m_Rate*m_Width,m_FingerTrans.localPosition.y ,m_FingerTrans.localPosition.z);
			
			m_BeforeRate = m_Rate;
		}
	}
}
