/*
 * Shows a level-up result panel with the level, HP and attack before and after. Init must run
 * first: it stores the OK callback, sets up the fade and frame slide items while the object is
 * briefly active, and leaves the object inactive. Show reactivates the object and animates both
 * items in. Hide animates them out and deactivates the object only when the frame's hide finishes.
 * Pressing OK only runs the stored callback and leaves hiding to the caller.
 */
using System;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
	/// <summary>
	/// ゴーレムレベルアップ結果ポップアップ
	/// </summary>
	public class GolemUpgradeResultPopup : MonoBehaviour
	{

		/// <summary>
		/// レベル前
		/// </summary>
		[SerializeField]
		private TextMesh m_BeforeLv;

		/// <summary>
		/// レベル後
		/// </summary>
		[SerializeField]
		private TextMesh m_AfterLv;

		/// <summary>
		/// HP前
		/// </summary>
		[SerializeField]
		private TextMesh m_BeforeHp;

		/// <summary>
		/// HP後
		/// </summary>
		[SerializeField]
		private TextMesh m_AfterHp;

		/// <summary>
		/// 攻撃前
		/// </summary>
		[SerializeField]
		private TextMesh m_BeforeAtk;

		/// <summary>
		/// 攻撃後
		/// </summary>
		[SerializeField]
		private TextMesh m_AfterAtk;

		[SerializeField]
		private GameObject m_MaxLvIcon;

		/// <summary>
		/// Set by Init and invoked directly by OnTouchLevelUpResultOK.
		/// </summary>
		private Action m_OKCallback;

		/// <summary>
		/// フェードアイテム
		/// </summary>
		private SlideListItemBaseNonCollider m_FadeItem;

		/// <summary>
		/// スライドアイテム
		/// </summary>
		private SlideListItemBaseNonCollider m_SlideItem;

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init(Action okCallback, Camera mainCamera)
		{
			m_OKCallback = okCallback;

			// アクティベートする(SlideItemをInitで使用しているため）
			gameObject.SetActive(true);

			// == FadeInItemの初期化 ==
			m_FadeItem = transform.FindChild("Fade").GetComponent<SlideListItemBaseNonCollider>();
			// The fade item is set up only when both it and its exSpriteBorder are found, and it
			// starts at the sprite's current alpha. The frame starts fully opaque.
			exSpriteBorder fadeSprite = null;
			if(m_FadeItem) {
				fadeSprite = m_FadeItem.GetComponent<exSpriteBorder>();
				if(fadeSprite) {
					Color spriteColor = fadeSprite.color;
					m_FadeItem.Init(null, m_FadeItem.transform.localPosition, 1, false, false, spriteColor.a, mainCamera);
				}
			}

			// == Frameの初期化 ==
			m_SlideItem = gameObject.transform.FindChild("Frame").GetComponent<SlideListItemBaseNonCollider>();
			if(m_SlideItem) {
				m_SlideItem.Init(null, m_SlideItem.transform.localPosition, 1, false, true, 1.0f, mainCamera);
			}

			// 初期化後は非アクティブにしておく
			gameObject.SetActive(false);
		}


		/// <summary>
		/// 表示
		/// </summary>
		public void Show()
		{
			// アクティブを復活させる
			gameObject.SetActive(true);

			// FadeItem表示
			m_FadeItem.Show(true);
			// SlideItem表示
			m_SlideItem.Show(true);
		}

		/// <summary>
		/// 隠す
		/// </summary>
		public void Hide()
		{
			// FadeItemを隠す
			m_FadeItem.Hide(true);
			// SlideItemを隠す
			m_SlideItem.Hide(true, 
				()=>
				{
					// コールバック
					GameObject self = this.gameObject;
					// 非アクティブにしておく
					self.SetActive(false);
				});
		}

		public void SetLevelBeforeAfter(int beforeLv, int afterLv, int maxLv)
		{
			m_BeforeLv.text = beforeLv.ToString();
			m_AfterLv.text = afterLv.ToString();

			// The max icon appears once the new level reaches or passes the cap, for example an
			// after level of 10 with a max of 10.
			if(afterLv >= maxLv) {
				m_MaxLvIcon.SetActive(true);
			}
			else {
				m_MaxLvIcon.SetActive(false);
			}
		}

		public void SetHpBeforeAfter(int beforeHp, int afterHp, string suffix = "")
		{
			// The suffix is appended unchanged to both values, so 120 and 150 with "%" show "120%"
			// and "150%".
			m_BeforeHp.text = beforeHp.ToString() + suffix;
			m_AfterHp.text = afterHp.ToString() + suffix;
		}

		public void SetAtkBeforeAfter(int beforeAtk, int afterAtk, string suffix = "")
		{
			m_BeforeAtk.text = beforeAtk.ToString() + suffix;
			m_AfterAtk.text = afterAtk.ToString() + suffix;
		}

		/// <summary>
		/// 結果OKボタンが押された
		/// </summary>
		public void OnTouchLevelUpResultOK()
		{
			m_OKCallback();
		}
	}
}
