/*
 * A level-up result popup. Init stores the OK callback and sets up a background fade and a sliding
 * frame. Show plays those effects plus a completion sound, and Hide slides the popup out. The
 * three Set methods write before-and-after level, HP and attack values into text meshes. Init must
 * run before Show, Hide or the OK button.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	public class LevelupResultPopup : MonoBehaviour
	{
		[SerializeField] private TextMesh	m_BeforeLv;
		[SerializeField] private TextMesh	m_AfterLv;

		[SerializeField] private TextMesh	m_BeforeHp;
		[SerializeField] private TextMesh	m_AfterHp;

		[SerializeField] private TextMesh	m_BeforeAtk;
		[SerializeField] private TextMesh	m_AfterAtk;

		[SerializeField] private GameObject	m_MaxLvIcon;

		System.Action m_OKCallback;

		SlideListItemBaseNonCollider m_FadeItem;	// 黒幕フェード演出
		SlideListItemBaseNonCollider m_SlideItem;	// スライドイン演出


		public void Init(System.Action okCallback, Camera mainCamera)
		{
			m_OKCallback = okCallback;

			// The popup is active only while its Fade and Frame children are set up. It is
			// switched off again below.
			gameObject.SetActive (true);

			// 黒幕フェード演出セットアップ
			m_FadeItem = gameObject.transform.FindChild("Fade").GetComponent<SlideListItemBaseNonCollider> ();
			if (m_FadeItem) {
				exSpriteBorder sprite = m_FadeItem.GetComponent<exSpriteBorder>();
				if (sprite) {
					Color color = sprite.color;
					// The fade targets the sprite's own alpha as its final opacity.
					m_FadeItem.Init (null, m_FadeItem.transform.localPosition, 1, false, false, color.a, mainCamera);
				}
			}
			m_SlideItem = gameObject.transform.FindChild ("Frame").GetComponent<SlideListItemBaseNonCollider>();
			if(m_SlideItem)
			{
				m_SlideItem.Init (null, m_SlideItem.transform.localPosition, 1, false, true, 1.0f, mainCamera);
			}

			gameObject.SetActive (false);
		}

		public void Show()
		{
			gameObject.SetActive(true);

			m_FadeItem.Show(true);
			m_SlideItem.Show (true);

			App.PauseBgm();
			App.PlaySound("UNIT_CHARA_LEVEL_UP_COMP", 1.0f, false);
			// The BGM is paused for the sound and resumes after 2.5 seconds, whether or not the
			// popup has been closed by then.
			Util.SetTimeout(() =>{ App.ResumeBgm(); }, 2.5f);
		}

		public void Hide()
		{
			m_FadeItem.Hide(true);
			// Deactivation waits for the slide-out callback so the animation is visible.
			m_SlideItem.Hide (true, () => {gameObject.SetActive(false);});
		}

		public void SetLevelBeforeAfter(int beforeLv, int afterLv, int maxLv)
		{
			m_BeforeLv.text= beforeLv.ToString();
			m_AfterLv.text = afterLv.ToString();

			// The max icon also shows when the levels are equal. For example, afterLv 50 with
			// maxLv 50 turns it on.
			if(afterLv >= maxLv)
			{
				m_MaxLvIcon.SetActive(true);
			}
			else
			{
				m_MaxLvIcon.SetActive(false);
			}
		}

		public void SetHpBeforeAfter(int beforeHp, int afterHp)
		{
			m_BeforeHp.text = beforeHp.ToString();
			m_AfterHp.text = afterHp.ToString();	
		}

		public void SetAtkBeforeAfter(int beforeAtk, int afterAtk)
		{
			m_BeforeAtk.text = beforeAtk.ToString();
			m_AfterAtk.text = afterAtk.ToString();	
		}

		public void OnTouchLevelUpResultOK()
		{
			m_OKCallback.Invoke();
		}
	}
}
