/*
 * Animates a TextMesh by adding one character of a waiting suffix each interval, then resetting to
 * the base text and starting over, until Stop disables the component.
 */
using UnityEngine;

namespace Tallafen.Common
{
	[RequireComponent(typeof(TextMesh))]
	public class WaitingTextMesh : MonoBehaviour {

		[SerializeField] float m_Interval = 1f;

		[SerializeField] string m_AppendWaiting = "...";

		char[] m_CashedChars;

		string m_BaseText = string.Empty;

		TextMesh m_Parent = null;

		bool m_IsPlaying = false;

		int m_CurrentIndex = 0;

		/// <summary>
		/// 嘘文字列を追加していく
		/// </summary>
		public void StartInterval(string baseText = "", string append = "")
		{
			// On the first call the TextMesh is cached and its current text becomes the base,
			// unless baseText overrides it.
			if(m_Parent == null)
			{
				m_Parent = GetComponent<TextMesh>();
				m_BaseText = m_Parent.text;
			}

			if(!string.IsNullOrEmpty(append)) {
				m_AppendWaiting = append;
			}
			if(!string.IsNullOrEmpty(baseText)) {
				m_BaseText = baseText;
				m_Parent.text = baseText;
			}

			m_CashedChars = m_AppendWaiting.ToCharArray();
			m_IsPlaying = true;
			enabled = true;

		}

		public void Stop() {
			enabled = false;
			m_IsPlaying = false;
		}

		float m_LastUpdateTime = 0;

		void Update()
		{


			if(!m_IsPlaying) { return; }
			float currentTime = Time.time;
			if(currentTime - m_LastUpdateTime < m_Interval) { return; }

			m_LastUpdateTime = currentTime;

			// With "...", successive ticks show base, base., base.., base..., then base again on
			// the fourth tick. m_CurrentIndex is not reset by StartInterval, so a restart
			// continues the cycle.
			if(m_CashedChars.Length <= m_CurrentIndex) {
				m_CurrentIndex = 0;
				m_Parent.text = m_BaseText;
				return;
			}

			m_Parent.text += m_CashedChars[m_CurrentIndex++].ToString();
		}

	}

}
