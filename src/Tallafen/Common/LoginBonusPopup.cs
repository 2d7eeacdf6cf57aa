/*
 * Popup that puts itself under the UiController popup view, then brings in a fading background
 * item and a sliding item, both set up with the popup camera. A touch plays a sound, hides both
 * items, and after the slide-out finishes it runs the stored callback and destroys itself.
 */
using UnityEngine;



namespace Tallafen.Common
{
	public class LoginBonusPopup : MonoBehaviour
	{
		[SerializeField]
		private SlideListItemBaseNonCollider m_FadeItem = null;
		[SerializeField]
		private SlideListItemBaseNonCollider m_SlideItem = null;

		public System.Action m_Callback = null;


		public void Init(System.Action callback)
		{
			m_Callback = callback;

			Transform popupTrans = UiController.GetInstance().PopupViewTrans;

			// Reparented and moved to the popup view's local origin before the items are set up
			// with their current local positions.
			gameObject.transform.parent = popupTrans;
			gameObject.transform.localPosition = Vector3.zero;

			Camera popupCamera = popupTrans.FindChild("PopupCamera").GetComponent<Camera>();
			gameObject.SetActive(true);

			// The fade item is set up only if it has an exSpriteBorder, and that border's current
			// alpha is passed in.
			if (m_FadeItem)
            {
                exSpriteBorder bg = m_FadeItem.GetComponent<exSpriteBorder>();
                if (bg)
                {
                    Color color = bg.color;
                    m_FadeItem.Init(null, m_FadeItem.transform.localPosition, 1, false, false, color.a, popupCamera);
                    m_FadeItem.Show(true);
                }
            }

			if (m_SlideItem)
			{
				m_SlideItem.Init(null, m_SlideItem.transform.localPosition, 1, false, true, 1, popupCamera);
				m_SlideItem.Show(true);
			}
		}

	    /// <summary>
	    /// タッチエリア
	    /// </summary>
	    public void OnTouchView()
	    {
	        App.PlaySound("OK");

			m_FadeItem.Hide(true);
			// The callback runs only when the slide-out has finished, and always before this
			// object is destroyed.
			m_SlideItem.Hide(true, ()=>{

				if(m_Callback != null)
				{
					m_Callback();
				}
                Destroy(gameObject);                
			});

	    }


	}
}
