/*
 * Drives an explanation popup made of a fading backdrop and a sliding frame. Init prepares both
 * animation items and leaves the object inactive. Show reactivates it and plays both in, and Hide
 * plays both out, deactivating the object once the frame's slide-out finishes.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class ExplanStatus : MonoBehaviour {
		[SerializeField] private GameObject m_fade;
		[SerializeField] private GameObject m_frame;

		Tallafen.Common.SlideListItemBaseNonCollider m_FadeItem;
		Tallafen.Common.SlideListItemBaseNonCollider m_SlideItem;

		public void Init()
		{
			gameObject.SetActive( true );

			m_FadeItem = m_fade.GetComponent<Tallafen.Common.SlideListItemBaseNonCollider>();
			if( m_FadeItem )
			{
				exSpriteBorder sprite = m_fade.GetComponent<exSpriteBorder>();
				if( sprite )
				{
					Color col = sprite.color;
					// The backdrop sprite's current alpha is passed as the last Init argument,
					// where the frame passes 1.0f.
					m_FadeItem.Init( null, m_FadeItem.gameObject.transform.localPosition , 1, false, false ,col.a );
				}
			}

			m_SlideItem = m_frame.GetComponent<Tallafen.Common.SlideListItemBaseNonCollider>();
			if( m_SlideItem )
			{
				m_SlideItem.Init( null, m_SlideItem.transform.localPosition , 1, false, true ,1.0f );
			}
			gameObject.SetActive( false );
		}

		public void Show()
		{
			gameObject.SetActive( true );
			if( m_FadeItem )
			{
				m_FadeItem.Show( true );
			}

			if( m_SlideItem )
			{
				m_SlideItem.Show( true );
			}
		}

		public bool IsOpen()
		{
			// Stays true during the hide animation, since the object is only deactivated in the
			// slide-out callback.
			return gameObject.activeSelf;
		}

		public void Hide()
		{
			if( m_FadeItem )
			{
				m_FadeItem.Hide( true );
			}

			if(m_SlideItem)
			{
				m_SlideItem.Hide( true , delegate() {
					gameObject.SetActive( false );
				} );
			}
		}

		public void OnTouchCloseButton(){
			Hide();
		}
	}
}
