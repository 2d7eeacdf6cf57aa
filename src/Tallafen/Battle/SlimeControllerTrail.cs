/*
 * Spins its object about the local z axis while MoveFlag is set and holds it still otherwise.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	public class SlimeControllerTrail : MonoBehaviour
	{
		private bool m_MoveFlag;
		public bool MoveFlag
		{
			get { return m_MoveFlag; }
			set { m_MoveFlag = value; }
		}
		
		private Vector3 m_TargetPos = Vector3.zero;
		public Vector3 TargetPos
		{
			get { return m_TargetPos; }
			set { m_TargetPos = value; }
		}
		
		private float rotateZ = 0f;
		
		//==============================================================
		/// <summary>
		/// 開始処理
		/// </summary>
		//==============================================================
		void Start()
		{
			
		}	//Start
		
		
		//==============================================================
		/// <summary>
		/// Update
		/// </summary>
		//==============================================================
		void Update()
		{
			if(m_MoveFlag == false)
				return;
			
			// 720 degrees per second independent of frame rate: at 30 fps about 24 degrees per
			// frame. The angle keeps accumulating without wrapping.
			rotateZ += Time.deltaTime * 360f * 2f;
			 transform.localRotation = Quaternion.Euler (0,0,rotateZ);
			
		}	//Update
		
	}	//SlimeControllerTrail
}	//Tallafen
