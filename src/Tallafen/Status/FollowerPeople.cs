/*
 * Writes a follower count and the fixed maximum of 1000 into two labels; a larger count is shown
 * as given.
 */
using UnityEngine;
using Tallafen;

namespace Tallafen.Status
{
	public class FollowerPeople : MonoBehaviour 
	{
		[SerializeField]
		private TextMesh m_countText;

		[SerializeField]
		private TextMesh m_maxCountText;

		private readonly int MAX_COUNT = 1000;

		public void Init(int count)
		{
			m_countText.text = count.ToString();
			m_maxCountText.text = MAX_COUNT.ToString();
		}
    }
}
