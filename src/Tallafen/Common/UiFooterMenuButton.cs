/*
 * A footer menu button whose only reaction is a one-off animation on tap; start, move and end
 * touches are ignored. Init stores the footer and caches the exSprite and its atlas from the same
 * object.
 */
using UnityEngine;

namespace Tallafen.Common
{
	[RequireComponent(typeof(Animation))]
	[RequireComponent(typeof(exSpriteAnimHelper))]
	public class UiFooterMenuButton : EventListener {

		/// <summary>ボタンの処理の間隔/// </summary>
		private const float Interval = 0.3f;

		/// <summary>フッター</summary>
		private UiFooter m_Footer;
		
		/// <summary>画像</summary>
		private exSprite m_Sprite;
		private exAtlas m_Atlas;

		/// <summary>ボタン間の待ち時間計測用</summary>
		private float m_Timer;

		private void Update () {
			if (this.m_Timer > 0f)
			{
				this.m_Timer -= Time.deltaTime;
			}
		}

		/// <summary>
		/// 初期化
		/// <param name="footer">Footer.</param>
		/// </summary>
		public void Init(UiFooter footer)
		{
			this.m_Footer = footer;
			this.m_Sprite = GetComponent<exSprite>();
			this.m_Atlas = this.m_Sprite.atlas;
		}
		
		public override void OnTouchStart(EventDispatcher.MousePosition mPos)
		{
		}
		
		public override void OnTouchMove(EventDispatcher.MousePosition mPos)
		{
		}
		
		public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
		{
		}

		/// <summary>
		/// Taps are dropped while the cooldown timer, decremented each frame in Update, is
		/// positive. Otherwise the clip is stopped and restarts from its first frame.
		/// </summary>
		public override void OnTouch(EventDispatcher.MousePosition mPos)
		{
			if (this.m_Timer > 0f)
			{
				return;
			}

			this.animation.Stop();
			this.animation.Play("FooterMenuButton");
		}
	}
}
