/*
 * Places a finger object at fraction m_Progress along the line from m_From to m_To, each frame and
 * also in the editor. The finger's end points are the given points shifted by +40 x, −40 y and −1
 * z. They are recomputed only when m_From or m_To changes, and a change to m_To also moves
 * m_Target onto that point.
 */
using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Common
{
	[ExecuteInEditMode]
	[Serializable]
	public class TutorialFingerUpdater : MonoBehaviour 
	{
		[SerializeField]
		public float m_Progress = 0.0f;
		[SerializeField]
		public Vector3 m_From = Vector3.zero;
		[SerializeField]
		public Vector3 m_To = Vector3.zero;

		private Vector3 m_FromBefore = Vector3.zero;
		private Vector3 m_ToBefore = Vector3.zero;

		private Vector3 m_FingerFrom;
		private Vector3 m_FingerTo;

		[SerializeField]
		public GameObject m_Finger;
		[SerializeField]
		public GameObject m_Target;
	
		private void Update () 
		{
			UpdateFingerPosFromTo();
			// For example, from (10,0,0), to (110,0,0) and progress 0.5 give finger ends of
			// (50,−40,−1) and (150,−40,−1), so the finger sits at (100,−40,−1).
			m_Finger.transform.position = m_FingerFrom + ((m_FingerTo-m_FingerFrom) * m_Progress);
		}
		private void UpdateFingerPosFromTo()
		{
			if (m_FromBefore != m_From)
			{
				m_FingerFrom = new Vector3(m_From.x+40f, m_From.y-40f, m_From.z-1f);
				m_FromBefore = m_From;
			}
			if (m_ToBefore != m_To)
			{
				m_FingerTo = new Vector3(m_To.x+40f, m_To.y-40f, m_To.z-1f);
				m_ToBefore = m_To;
				if(m_Target!=null)
					m_Target.transform.position = m_To;
			}
		}
	}
}
