/*
 * Counts a time value down by the frame time while playing, and when it reaches zero or below it
 * stops and invokes the callback. Init stores the time and the callback and returns the timer, so
 * calls can be chained. Stop also disables the component, which stops Unity from calling Update
 * until Start enables it again.
 */
using UnityEngine;
using System;

namespace Tallafen.Common
{
	public class Timer : MonoBehaviour 
	{
		/// <summary>誕生して何秒経ったか</summary>
		[SerializeField]
		private float m_Timer;
		/// <summary>タイマー作動中か.</summary>
		protected bool m_IsPlaying = false;

		protected Action m_Callback;

		public float CurrentTime
		{
			get
			{
				return m_Timer;
			}
		}

		/// <summary>Timerを初期化します.</summary>
		/// <param name="time">残りタイマー(秒)。</param>
		/// <param name="callback">Completeコールバック</param>
		public virtual Timer Init (float time, Action callback)
		{
			m_Timer = time;
			m_Callback = callback;
			
			return this;
		}
		
		/// <summary>
		/// タイマーを再生します。
		/// </summary>
		public void Start()
		{
			// Unity also calls a method named Start once when the component first runs, so the
			// timer starts playing then as well.
			m_IsPlaying	= true;
			this.enabled = true;
		}
		
		/// <summary>
		/// タイマーを停止します。
		/// </summary>
		public void Stop()
		{
			m_IsPlaying = false;
			this.enabled = false;
		}

		protected virtual void Update()
		{
			if ( m_IsPlaying == true )
			{
				m_Timer -= Time.deltaTime;
				
				// 残り秒数を超過した際にイベント発火
				if( m_Timer <= 0 )
				{
					// Stop runs before the callback, so the callback can call Init and Start again
					// without the old run overriding them.
					Stop();
					if( m_Callback != null )
					{
						m_Callback();
					}
				}
			}
		}
	}
}
