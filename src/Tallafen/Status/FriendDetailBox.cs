/*
 * Fills three labels with the name, level and appeal held in the given UserStatusBox's userInfo
 * and activates the box; Hide deactivates it again.
 */
using UnityEngine;

namespace Tallafen.Status
{
	/// <summary>
	/// フォロー・フォロワー一覧で選んだユーザの詳細
	/// </summary>
	public class FriendDetailBox : MonoBehaviour
	{
		[SerializeField] private TextMesh m_name;
		[SerializeField] private TextMesh m_level;
		[SerializeField] private TextMesh m_appeal;

		/// <summary>
		/// 選んだユーザの情報を表示する
		/// </summary>
		public void Init(FriendListView listView, UserStatusBox userStatusBox)
		{
			UserStatusBox.UserInfo info = userStatusBox.userInfo;
			m_name.text = info.name;
			m_level.text = info.level.ToString();
			m_appeal.text = info.appeal;
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
