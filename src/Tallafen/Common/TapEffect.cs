using UnityEngine;

namespace Tallafen.Common
{
	public class TapEffect : MonoBehaviour 
	{
		[SerializeField]
		private Transform m_TapTrans;

		public void SetTapPos(Vector2 pos)
		{
			// Moves the tap marker to the given local x and y and keeps its own z depth.
			m_TapTrans.localPosition = new Vector3(pos.x, pos.y, m_TapTrans.localPosition.z);
		}
	}
}
