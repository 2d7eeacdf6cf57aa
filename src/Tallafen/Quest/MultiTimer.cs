/*
 * Counts down from 15 seconds while running, shows the whole seconds left, turns the digits red at
 * 5 or below and starts the battle when the count reaches 0. Init and ResetTimer restore 15 and
 * stop the count, and StartTimer resumes from the current value.
 */
using UnityEngine;

namespace Tallafen.Quest
{
	public class MultiTimer : MonoBehaviour
	{
		private const float MaxTime = 15f;
		private const float AlertTime = 5f;

		[SerializeField]
		private exSpriteFont m_Num;

		private float m_Time;
		private bool  m_IsPlaying;

		private ViewBase<QuestController> m_View;


		public void Init( ViewBase<QuestController> view )
		{
			m_View = view;

			m_Time = MaxTime;
			m_Num.text = Mathf.FloorToInt( m_Time ).ToString();

			gameObject.SetActive( false );
		}


		public void Show()
		{
			gameObject.SetActive( true );
		}

		
		public void Hide()
		{
			gameObject.SetActive( false );
		}


		public void StartTimer()
		{
			m_IsPlaying = true;
		}
		public void ResetTimer()
		{
			m_Time = MaxTime;
			m_Num.text = Mathf.FloorToInt( m_Time ).ToString();
			 
			m_IsPlaying = false;
		}




		void Update()
		{
			if( m_IsPlaying )
			{
				m_Time -= Time.deltaTime;
				int intTime = Mathf.FloorToInt( m_Time );
				// Stopping first makes the battle start only once; at 0.9 seconds left the floor
				// is 0 and it fires.
				if( intTime <= 0 )
				{
					m_IsPlaying = false;
					QuestManager.I.StartBattle( null, null );
				}


				if( intTime <= AlertTime )
				{
					m_Num.topColor = Color.red;
					m_Num.botColor = Color.red;
				}
				m_Num.text = intTime.ToString();
			}
		}
	}
}
