/*
 * The mole item's balloon: a frame, an arrow, a label, a title and a remaining-time text. Update
 * fades the frame, arrow and title to the public m_AlphaColor whenever it changes. The label's
 * alpha is written only by Hide, which zeroes it along with the rest and deactivates the time
 * text.
 */
using Tallafen.Common;
using System;
using UnityEngine;

namespace Tallafen.Farm
{
	public class MoleWeaponBalloon : MonoBehaviour
	{
		private TextMesh m_Time;

		private exSpriteBorder m_Frame;

		private exSprite m_Arrow;

		private exSprite m_Label;

		private AutoResizeTextMesh m_Title;

		public float m_AlphaColor;

		private float m_BeforeColor;

		public void Init()
		{
			this.m_Frame = base.GetComponent<exSpriteBorder>();
			this.m_Arrow = (base.transform.FindChild("Arrow/Icon").GetComponent(typeof(exSprite)) as exSprite);
			this.m_Time = (base.transform.FindChild("Time").GetComponent(typeof(TextMesh)) as TextMesh);
			this.m_Label = (base.transform.FindChild("Label").GetComponent(typeof(exSprite)) as exSprite);
			this.m_Title = (base.transform.FindChild("Title").GetComponent(typeof(AutoResizeTextMesh)) as AutoResizeTextMesh);
			// Init must run before the other methods; it ends with an empty title and everything
			// hidden.
			this.SetTitle(string.Empty);
			this.Hide();
		}

		public void Hide()
		{
			this.m_AlphaColor = 0f;
			this.m_BeforeColor = 0f;
			this.SetAlphaColor(0f);
			this.m_Time.gameObject.SetActive(false);
		}

		public void Show()
		{
			this.m_Title.SetText(this.m_Title.Text);
			base.animation.Play("MoleWeaponBalloonShow");
		}

		public void SetTime(TimeSpan time)
		{
			// Days fold into hours, so 1 day 3 h 5 min 9 s shows "27:05:09". Above 100 hours the
			// label and text move 6 units further left, and exactly 100 keeps the nearer offsets.
			int num = time.Days * 24 + time.Hours;
			this.m_Time.text = num.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
			if (num > 100)
			{
				this.m_Label.transform.SetLocalPositionX(-55f);
				this.m_Time.transform.SetLocalPositionX(-40f);
			}
			else
			{
				this.m_Label.transform.SetLocalPositionX(-49f);
				this.m_Time.transform.SetLocalPositionX(-34f);
			}
		}

		public void SetTitle(string title)
		{
			this.m_Title.SetText(title);
		}

		private void Update()
		{
			if (this.m_AlphaColor == this.m_BeforeColor)
			{
				return;
			}
			this.SetAlphaColorWithoutLabel(this.m_AlphaColor);
			this.m_BeforeColor = this.m_AlphaColor;
		}

		private void SetAlphaColorWithoutLabel(float alpha)
		{
			this.m_Frame.color = new Color(this.m_Frame.color.r, this.m_Frame.color.g, this.m_Frame.color.b, alpha);
			this.m_Arrow.color = new Color(this.m_Arrow.color.r, this.m_Arrow.color.g, this.m_Arrow.color.b, alpha);
			this.m_Title.SetAlphaColor(alpha);
		}

		private void SetAlphaColor(float alpha)
		{
			this.SetAlphaColorWithoutLabel(alpha);
			this.m_Label.color = new Color(this.m_Label.color.r, this.m_Label.color.g, this.m_Label.color.b, alpha);
		}
	}
}
