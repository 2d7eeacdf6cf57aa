/*
 * Shows one stat as a bar with a number. SetValue maps a value to a bar width between 20 and 156
 * and tweens both the width and the shown number over 0.6 seconds, while zero hides the bar at
 * once. Init must run before use, and it ends with Reset, which zeroes the meter.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	public class ParamMeter : MonoBehaviour
	{
		exSprite m_Icon;
		TextMesh m_Label;
		exSpriteBorder m_Frame;
		exSpriteBorder m_Now;
		exSpriteFont m_Value;
		int m_NowValue;
		readonly float METER_WIDTH_MIN = 20;
		readonly float METER_WIDTH_MAX = 156;

		public void Init()
		{
			m_Icon = transform.FindChild("Icon").GetComponent<exSprite>();
			m_Label = transform.FindChild("Label").GetComponent<TextMesh>();
			m_Frame = transform.FindChild("Meter").GetComponent<exSpriteBorder>();
			m_Now = m_Frame.transform.FindChild("Now").GetComponent<exSpriteBorder>();
			m_Value = m_Now.transform.FindChild("Value").GetComponent<exSpriteFont>();
			Reset();
		}

		public void SetAlphaColor(float alpha)
		{
			m_Icon.color = new Color(m_Icon.color.r, m_Icon.color.g, m_Icon.color.b, alpha);
			m_Label.color = new Color(m_Label.color.r, m_Label.color.g, m_Label.color.b, alpha);
			m_Frame.color = new Color(m_Frame.color.r, m_Frame.color.g, m_Frame.color.b, alpha);
			m_Now.color = new Color(m_Now.color.r, m_Now.color.g, m_Now.color.b, alpha);
			m_Value.topColor = new Color(m_Value.topColor.r, m_Value.topColor.g, m_Value.topColor.b, alpha);
			m_Value.botColor = new Color(m_Value.botColor.r, m_Value.botColor.g, m_Value.botColor.b, alpha);
		}

		public void SetValue(int nowValue, int maxValue, string suffix)
		{
			// Stopping any running tween on this meter keeps two tweens from writing the width at
			// the same time.
			iTween.Stop(gameObject);

			// A value of 1 maps to the minimum width and maxValue to the maximum. With maxValue
			// 10, unitWidth is 136/9 ≈ 15.11 and metaWidth ≈ 4.89, so 1 gives 20 and 10 gives 156.
			var unitWidth = (METER_WIDTH_MAX - METER_WIDTH_MIN) / (maxValue - 1);
			var metaWidth = METER_WIDTH_MIN - unitWidth;

			if (nowValue == 0)
			{
				m_Value.text = "0" + suffix;
				m_Now.width = METER_WIDTH_MIN;
				// A zero scale hides the bar. The width goes back to the minimum so the next tween
				// grows from there.
				m_Now.scale = Vector2.zero;
				m_NowValue = nowValue;
				return;
			}

			m_Now.scale = Vector2.one;

			var nowWidth = unitWidth * nowValue + metaWidth;
			var oldWidth = m_Now.width;

			iTween.ValueTo(gameObject, iTween.Hash(
				"from", 0f,
				"to", 1f,
				"time", 0.6f,
				"easetype", iTween.EaseType.linear,
				"onupdate", (System.Action<float>)(v => {
					m_Now.width = nowWidth * v + oldWidth * (1f - v);
					// The number counts from m_NowValue, which changes only when the tween
					// completes. Going from 3 to 7, it shows 5 halfway through.
					m_Value.text = string.Format("{0}{1}", (int)(nowValue * v + m_NowValue * (1f - v) ), suffix);
				}),
				"oncomplete", (System.Action)(() => {
					m_NowValue = nowValue;
				})
			));
		}

		public void Reset()
		{
			SetValue(0, 10, string.Empty);
		}
	}
}
