/*
 * A confirmation popup for an experience exchange. Init stores the submit and cancel callbacks and
 * sets up a background fade and a sliding frame. Show and Hide play those two effects. setExp
 * fills in the two experience figures and caps the total at a maximum read from the player's
 * model. The buttons only forward to the stored callbacks, so Init must run before any other call.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	public class ExchangeConfPopup : MonoBehaviour
	{
		[SerializeField] private TextMesh	m_confMessageText;
		[SerializeField] private TextMesh	m_myExpConfText;
		[SerializeField] private TextMesh	m_sumExpConfText;
		[SerializeField] private GameObject	m_warningObject;

		System.Action m_submitCallback;
		System.Action m_cancelCallback;

		SlideListItemBaseNonCollider m_FadeItem;	// 黒幕フェード演出
		SlideListItemBaseNonCollider m_SlideItem;	// スライドイン演出

		JSONObject m_My;
		

		public void Init(System.Action submitCallback, System.Action cancelCallback, Camera mainCamera)
		{
			m_submitCallback = submitCallback;
			m_cancelCallback = cancelCallback;

			// The popup is switched on only while its Fade and Frame children are set up. It stays
			// inactive until Show.
			gameObject.SetActive (true);

			// 黒幕フェード演出セットアップ
			m_FadeItem = gameObject.transform.FindChild("Fade").GetComponent<SlideListItemBaseNonCollider> ();
			if (m_FadeItem) {
				exSpriteBorder sprite = m_FadeItem.GetComponent<exSpriteBorder>();
				if (sprite) {
					Color color = sprite.color;
					// The fade uses the sprite's current alpha as its target, so the backdrop
					// darkens to the opacity set on the sprite.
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

			// Show and Hide clear the cached model JSON so the next setExp reads it again.
			m_My = null;
		}

		public void Hide()
		{
			m_FadeItem.Hide(true);
			// The object is deactivated only in the slide-out completion callback, so the
			// animation can finish first.
			m_SlideItem.Hide (true, () => {gameObject.SetActive(false);});

			m_My = null;
		}

		public void setExp(int myExp, int sumExp)
		{
			if (m_My == null) {
				m_My = ModelManager<MyModelManager, MyModel>.I.Json;
			}

			int max_exp = m_My.GetField ("mxce").i;
			// For example, with an "mxce" of 1000 and a sumExp of 1200, the caution message
			// appears and 1000 is displayed instead of 1200.
			if (sumExp > max_exp) {
				m_confMessageText.text = Util.Translate ("UNIT_CAUTION_EXCHANGE_MAX_CHARA_EXP");
				sumExp = max_exp;
			} else {
				m_confMessageText.text = Util.Translate ("UNIT_CONFIRM_EXCHANGE");
			}

			m_myExpConfText.text = myExp.ToString();
			m_sumExpConfText.text = sumExp.ToString();
		}

		public void SetWarningActive (bool active)
		{
			m_warningObject.SetActive (active);
		}

		public void OnTouchCloseButton()
		{
			m_cancelCallback.Invoke();
		}

		public void OnTouchSubmitExchangeButton()
		{
			m_submitCallback.Invoke();
		}
	}
}
