/*
 * Holds the friend tab's sort box and lets callers enable or disable touches on its order-type
 * button by switching that child's box collider.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	// フレンドタブの並び順
	public class FriendSortField : MonoBehaviour
	{
		#region インスペクタ用
		[SerializeField] private GameObject m_userSortBox;
		#endregion
		
		#region メンバー
		private ButtonPos m_defaultPos = new ButtonPos () {
            userSortBox = -245f,
		};
		#endregion
		
		#region イベント受付
		
		public void Init ()
		{

		}
		
		public void SetSortButtonsCollider (bool bEnable)
		{
            m_userSortBox.transform.FindChild("ButtonOrderType").GetComponent<BoxCollider>().enabled = bEnable;
		}
		
		#endregion
		#region ボタン仕切り
		private class ButtonPos {
            public float userSortBox;
		}
	
		#endregion
	}
}
