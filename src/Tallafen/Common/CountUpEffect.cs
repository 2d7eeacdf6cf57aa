/*
 * Shows a "+N" counter beside an icon whose number counts up smoothly. Show zeroes the total,
 * shows "+0" and plays the show clip. AddCount raises the target total and tweens the displayed
 * number toward it over one second. Hide plays the hide clip or drops the alpha to zero at once.
 * m_NowShowCount holds the displayed value across calls, so each new AddCount continues from
 * wherever the running tween has reached.
 */
using UnityEngine;
using System;

namespace Tallafen.Common
{
	public class CountUpEffect : MonoBehaviour 
	{
		[SerializeField]
		private exSpriteFont m_Count;
		[SerializeField]
		private exSprite m_Icon;
		
		private const string SHOW_ANIM_NAME = "CountUpEffectShow";
		private const string HIDE_ANIM_NAME = "CountUpEffectHide";
		
		private int m_CurrentCount;
		/// <summary>
		/// Float so the tween can hold fractional progress. For example, AddCount(3) and then
		/// AddCount(2) half a second later starts the second tween near 1.5 and runs it to 5.
		/// </summary>
		private float m_NowShowCount;
		
		public void Show()
		{
			m_CurrentCount = 0;
			m_NowShowCount = 0;
			iTween.Stop(gameObject);
			SetCount(m_CurrentCount);
			
			animation.Stop();
			animation.Play(SHOW_ANIM_NAME);
		}
		
		public void AddCount(int count)
		{
			m_CurrentCount += count;
			CountUpAnim(m_NowShowCount, m_CurrentCount);
		}
		
		public void Hide(bool isAnim)
		{
			animation.Stop();

			if (isAnim == true)
			{
				animation.Play(HIDE_ANIM_NAME);
			}
			else
			{
				SetAlphaColor(0f);
			}
		}
		
		private void SetAlphaColor(float alpha)
		{
			m_Count.topColor = new Color(m_Count.topColor.r,m_Count.topColor.g,m_Count.topColor.b,alpha);
			m_Count.botColor = new Color(m_Count.botColor.r,m_Count.botColor.g,m_Count.botColor.b,alpha);
			m_Icon.color = new Color(m_Icon.color.r,m_Icon.color.g,m_Icon.color.b,alpha);
		}
		
		private void CountUpAnim(float fromCount, float toCount)
		{
			// iTween.Stop on the object ends the tween still running, so two ValueTo tweens never
			// write m_NowShowCount at the same time.
			iTween.Stop(gameObject);
			iTween.ValueTo (gameObject, 
				iTween.Hash("from",fromCount,
					"to",toCount,
					"time",1f,
					"easetype",iTween.EaseType.linear,
					"onupdate", new Action<float>((float nowValue)=>
						{
							m_NowShowCount = nowValue;
							SetCount((int)m_NowShowCount);
						}),
					"oncomplete", new Action(()=>
						{
							// onupdate truncates the float, so the exact integer total is written
							// once the tween ends.
							SetCount(m_CurrentCount);
						})
				)
			);
		}
		
		private void SetCount(int count)
		{
			m_Count.text = "+" + count.ToString();
		}
	}

}
