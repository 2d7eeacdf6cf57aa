/*
 * A fading balloon over a farm object that shows a title and a heart count through a Freshness
 * child. Init looks up the frame, arrow, title and Freshness children, so it must run before any
 * other call, and it leaves the balloon hidden. Update applies the public m_AlphaColor to every
 * part, but only when it differs from the last value applied. Hide applies zero at once.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	public class FreshnessBalloon : MonoBehaviour
	{
		private Freshness m_Freshness;

		private exSpriteBorder m_Frame;

		private exSprite m_Arrow;

		private Tallafen.Common.AutoResizeTextMesh m_Title;

		public float m_AlphaColor;

		private float m_BeforeColor;

		public void Init(Camera camera)
		{
			this.m_Frame = base.GetComponent<exSpriteBorder>();
			this.m_Arrow = (base.transform.FindChild("Arrow/Icon").GetComponent(typeof(exSprite)) as exSprite);
			this.m_Freshness = (base.transform.FindChild("Freshness").GetComponent(typeof(Freshness)) as Freshness);
			this.m_Freshness.Init(camera);
			this.m_Title = (base.transform.FindChild("Title").GetComponent(typeof(Tallafen.Common.AutoResizeTextMesh)) as Tallafen.Common.AutoResizeTextMesh);
			this.m_Title.SetText(string.Empty);
			this.Hide();
		}

		public void Hide()
		{
			this.m_AlphaColor = 0f;
			this.m_BeforeColor = 0f;
			this.SetAlphaColor(0f);
		}

		public void Show()
		{
			this.m_Title.SetText(this.m_Title.Text);
			base.animation.Play("FreshnessBalloonShow");
		}

		public void SetFreshness(int count)
		{
			this.m_Freshness.SetHeartCount(count);
		}

		public void SetTitle(string title)
		{
			this.m_Title.SetText(title);
		}

		/// <summary>
		/// Comparing against m_BeforeColor limits the four colour writes to frames where
		/// m_AlphaColor changed; a step from 0 to 0.5 writes once.
		/// </summary>
		private void Update()
		{
			if (this.m_AlphaColor == this.m_BeforeColor)
			{
				return;
			}
			this.SetAlphaColor(this.m_AlphaColor);
			this.m_BeforeColor = this.m_AlphaColor;
		}

		private void SetAlphaColor(float alpha)
		{
			this.m_Frame.color = new Color(this.m_Frame.color.r, this.m_Frame.color.g, this.m_Frame.color.b, alpha);
			this.m_Arrow.color = new Color(this.m_Arrow.color.r, this.m_Arrow.color.g, this.m_Arrow.color.b, alpha);
			this.m_Title.SetAlphaColor(alpha);
			this.m_Freshness.SetAlphaColor(alpha);
		}
	}
}
