/*
 * A footer button that plays touch animations, forwards taps to its UiFooter, and shows lock,
 * selection, notification-count and event-icon states. Init must run first: it stores the footer
 * and menu type, caches the collider used by SetCollideEnable, and turns every indicator off.
 */
using UnityEngine;

namespace Tallafen.Common
{
	[RequireComponent(typeof(BoxCollider))]
	[RequireComponent(typeof(Animation))]
	public class UiFooterButton : EventListener {
		
		/// <summary>ボタンの処理の間隔/// </summary>
		private const float Interval = 0.3f;

		/// <summary>ボタンのタイプ</summary>
		private UiController.MenuType m_MenuType;

		/// <summary>フッター</summary>
		private UiFooter m_Footer;
		
		/// <summary>ボタンの画像</summary>
		[SerializeField]
		private SpriteRenderer m_Icon;
		[SerializeField]
		private Sprite m_ActiveSprite;
		[SerializeField]
		private Sprite m_DeactiveSprite;

		/// <summary>ボタン間の待ち時間計測用</summary>
		private float m_Timer;

		[SerializeField]
		private GameObject m_LockIcon;

		/// <summary>
		/// While this is true, every touch handler returns early, so no animation plays and the
		/// footer is never notified.
		/// </summary>
		private bool m_IsLocked;

		[SerializeField]
		private NotificationIcon m_notificationIcon;

		private Collider m_Collider;

		[SerializeField]
		private GameObject m_EventIcon;
		private Material  m_EventIconMaterial;

		/// <summary>
		/// Counts the cooldown down by frame time; OnTouch ignores taps while the timer is still
		/// positive.
		/// </summary>
		private void Update () {
			if (this.m_Timer > 0f)
			{
				this.m_Timer -= Time.deltaTime;
			}
		}

		/// <summary>
		/// 初期化
		/// <param name="footer">Footer.</param>
		/// <param name="type">Type.</param>
		/// </summary>
		public void Init(UiFooter footer, UiController.MenuType type)
		{
			this.m_Footer = footer;
			this.m_MenuType = type;

			this.SetBtnActive(false);
			this.m_Collider = this.GetComponent<Collider>();
			this.SetLock(false);
			this.m_notificationIcon.gameObject.SetActive(false);
			this.m_EventIcon.SetActive(false);
		}
		

		/// <summary>
		/// ボタンのロック処理
		/// 見た目変えたり、タッチできないようにしたり
		/// </summary>
		/// <param name="isLocked">If set to <c>true</c> is locked.</param>
		public void SetLock(bool isLocked)
		{
			this.m_IsLocked = isLocked;

			if (this.m_IsLocked) {
				this.m_LockIcon.SetActive(true);
				// Locked buttons are tinted 60% grey, and unlocking restores full white.
				this.m_Icon.color = new Color(0.6f, 0.6f, 0.6f, 1f);
			} else {
				this.m_LockIcon.SetActive(false);
				this.m_Icon.color = new Color(1f, 1f, 1f, 1f);
			}
		}

		public override void OnTouchStart(EventDispatcher.MousePosition mPos)
		{
			if (this.m_IsLocked)
			{
				return;
			}

			// The clip is stopped first so the press animation always starts again from its first
			// frame.
			animation.Stop();
			animation.Play("FooterButtonTouchStart");
		}
		
		public override void OnTouchMove(EventDispatcher.MousePosition mPos)
		{
		}
		
		public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
		{
			if (this.m_IsLocked)
			{
				return;
			}

			animation.Play("FooterButtonTouch");
		}

		/// <summary>
		/// A completed tap plays the release animation and the select sound, then hands the menu
		/// type to the footer, which decides what the tap does.
		/// </summary>
		public override void OnTouch(EventDispatcher.MousePosition mPos)
		{
			if (this.m_IsLocked)
			{
				return;
			}

			if (this.m_Timer > 0f)
			{
				return;
			}

			animation.Stop();
			animation.Play("FooterButtonTouchEnd");

			App.PlaySound ("SELECT", 1f, false);
			this.m_Footer.OnTouchMenu(this.m_MenuType);
		}
		
		/// <summary>
		/// ボタンのアニメーションをリセットする
		/// スライドアウトしてから呼ぶ
		/// </summary>
		public void Reset()
		{
			animation.Stop();
		}

		public void SetNotificationCount(int count)
		{
			this.m_notificationIcon.SetCount(count);
		}

		public void HideNotificationCount()
		{
			this.m_notificationIcon.Hide();
		}

		public void SetFooterIcon(string path) {
			// The icon is activated inside the load callback, so it stays hidden until
			// TextureManager invokes that callback.
			new TextureManager().Load(this.m_EventIcon, path, delegate {
				this.m_EventIcon.SetActive(true);
				return 1;
			});
		}

		public void HideEventIcon() {
			this.m_EventIcon.SetActive(false);
		}

		public void SetCollideEnable(bool bEnable)
		{
			// Uses the collider cached in Init; calling this before Init throws because the field
			// is still null.
			m_Collider.enabled = bEnable;
		}

		/// <summary>
		/// Only swaps the sprite; the lock tint and the collider are left unchanged.
		/// </summary>
		public void SetBtnActive(bool isActive) {

			if (!isActive) {
				m_Icon.sprite = m_DeactiveSprite;
			} else {
				m_Icon.sprite = m_ActiveSprite;
			}

		}
	}
}
