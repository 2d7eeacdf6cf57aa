/*
 * A timer that writes the remaining whole seconds, clamped at zero, into the exSpriteFont on its
 * own object on every Update. Once that number falls below m_AlertTime, it switches the text to
 * the alert colour. Init caches the font and restores the default colour before the base setup, so
 * Init must run before Update reads m_SpriteFont.
 */
using UnityEngine;
using System;

namespace Tallafen.Common
{
	[RequireComponent(typeof(exSpriteFont))]
	public class Timer_exSpriteFont : Timer
	{
		private exSpriteFont m_SpriteFont;
		/// <summary>タイマー点滅判定閾値.</summary>
		[SerializeField]
		protected float m_AlertTime = 5f;
		/// <summary>テキストのカラー.</summary>
		[SerializeField]
		protected Color32 m_DefaultColor = Color.white;
		/// <summary>タイマー点滅判定時のカラー.</summary>
		[SerializeField]
		protected Color32 m_AlertColor = Color.red;

		/// <summary>Timerを初期化します.</summary>
		/// <param name="time">残りタイマー(秒)。</param>
		/// <param name="callback">Completeコールバック</param>
		public override Timer Init(float time, Action callback)
		{
			m_SpriteFont = GetComponent<exSpriteFont>();
			SetColor(m_DefaultColor);
			return base.Init(time, callback);
		}

		private void SetColor(Color32 color)
		{
			m_SpriteFont.topColor = color;
			m_SpriteFont.botColor = color;
		}

		protected override void Update()
		{
			base.Update();

			// Floors the remaining time; negative values, left after the last frame, show as 0.
			int displayText = Mathf.Max(0, Mathf.FloorToInt(base.CurrentTime));
			m_SpriteFont.text = displayText.ToString();

			// For example, 5.7 seconds shows 5, which is not below 5, so the text stays default;
			// 4.9 shows 4 and turns red. Only Init restores the default colour.
			if (displayText < m_AlertTime)
				SetColor(m_AlertColor);
		}
	}
}
