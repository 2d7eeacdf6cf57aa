/*
 * Loading overlay with two text meshes, a main text and a shadow, set from translation keys, plus
 * a hint panel that can show a tip. Init must run first because it looks up the child objects by
 * name, and every other method uses those fields. Show, ShowWithHint and Hide turn the whole
 * overlay on or off and always reset the hint first.
 */
using UnityEngine;

namespace Tallafen.Common
{
	public class LoadingScreen : MonoBehaviour
	{
		private EventDispatcher m_EventDispatcher;

		private TextMesh m_Text;
		private TextMesh m_TextShadow;

		private GameObject m_hint = null;

		public EventDispatcher EventDispatcher
		{
			get { return m_EventDispatcher; }
		}

	    public void Init()
	    {
	        // The names "LoadingScreenCamera", "LoadingText" and "LoadingTextShadow" must exist as
	        // direct children, or GetComponent is called on null.
	        m_EventDispatcher = transform.FindChild("LoadingScreenCamera").GetComponent<EventDispatcher>();

			m_Text = transform.FindChild ("LoadingText").GetComponent<TextMesh>();
			m_TextShadow = transform.FindChild ("LoadingTextShadow").GetComponent<TextMesh>();

			// The hint lives under the camera child, not directly under this object.
			m_hint = gameObject.transform.FindChild("LoadingScreenCamera").gameObject.transform.FindChild("Hint").gameObject;
	    }

		public void SetLoading()
		{
			// Both meshes get the same string so the shadow lines up with the text.
			m_Text.text = Util.Translate("COMMON_LOADING");
			m_TextShadow.text = Util.Translate("COMMON_LOADING");
		}

		public void SetCommunicating()
		{
			m_Text.text = Util.Translate("COMMON_COMMUNICATING");
			m_TextShadow.text = Util.Translate("COMMON_COMMUNICATING");
		}

		public void SetMatching()
		{
			m_Text.text = Util.Translate("COMMON_MATCHING");
			m_TextShadow.text = Util.Translate("COMMON_MATCHING");
		}

		public void SetWaiting()
		{
			m_Text.text = Util.Translate("COMMON_WAITING");
			m_TextShadow.text = Util.Translate("COMMON_WAITING");
		}

		/// <summary>
		/// 表示する
		/// </summary>
		public void Show()
	    {
			// A plain Show always hides any hint left over from an earlier ShowWithHint.
			m_hint.SetActive (false);

	        gameObject.SetActive(true);
	    }

		/// <summary>
		/// ヒント画像の付いた表示
		/// </summary>
		public void ShowWithHint()
		{
			// The hint starts hidden and is turned on only when a UiController exists and gives
			// back a tip.
			m_hint.SetActive (false);

			UiController uiCtrl = UiController.GetInstanceIfPossible();

			if(uiCtrl != null)
			{
				Tips tips = uiCtrl.getTips (null);

				if(tips != null)
				{
					GameObject obj = m_hint.transform.FindChild("HintText").gameObject;
					TextMesh text;

					text = obj.GetComponent<TextMesh>();

					// The character size is set every time, so the tip text has a fixed size
					// whatever the prefab holds.
					text.characterSize = 6.5f;

					text.text = tips.body;

					m_hint.SetActive (true);
				}
			}

			gameObject.SetActive(true);
		}

		public void Hide()
		{
			// The hint is hidden along with the overlay so the next Show starts without it.
			m_hint.SetActive (false);

			gameObject.SetActive(false);
		}
	}
}
