/*
 * Writes a follow count and the fixed maximum of 25 into two labels; a count above 25 is shown as
 * given.
 */
using UnityEngine;
using Tallafen;

namespace Tallafen.Status
{
	public class FollowPeople : MonoBehaviour 
	{
		[SerializeField]
		private TextMesh m_countText;

		[SerializeField]
		private TextMesh m_maxCountText;

		private readonly int MAX_COUNT = 25;

		public void Init(int count)
		{
			m_countText.text = count.ToString();
			m_maxCountText.text = MAX_COUNT.ToString();
		}
    }
}
