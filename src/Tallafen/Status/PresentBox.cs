/*
 * Fills one present entry from a JSON object: Init keeps the owning view, stores the numeric "id"
 * field and shows the "text" field in the description label.
 */
using UnityEngine;

namespace Tallafen.Status
{
	public class PresentBox : MonoBehaviour {

		PresentView m_presentView;

		[System.Serializable]
		public class PresentInfo
		{
			public int id;
		}

		PresentInfo m_presentInfo = new PresentInfo();

		[SerializeField]
		TextMesh m_presentName;
		[SerializeField]
		SpriteRenderer m_presentImage;
		[SerializeField]
		GameObject m_acceptButton;
		[SerializeField]
		TextMesh m_desc;

		public void Init(PresentView presentView, JSONObject present)
		{
			m_presentView = presentView;

			// The JSON number is cast to int, so a fractional value such as 3.7 is truncated to 3.
			m_presentInfo.id = (int)present.GetField("id").n;
			m_desc.text = present.GetField("text").str;
		}

		public void OnTouchAcceptButton()
		{
		}

	} // class PresentBox
} // namespace Tallafen.Status
