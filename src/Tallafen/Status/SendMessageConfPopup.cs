/*
 * Shows a confirmation popup over the popup view and passes on the user's choice. Init stores the
 * submit callback, moves the popup under the popup view, finds that view's PopupCamera and shows
 * the optional fade and slide items with it. Submit runs the callback first; both buttons then
 * hide both items and destroy the popup only once the slide item finishes hiding.
 */
using UnityEngine;
using System;

namespace Tallafen.Status{
	using Common;
	
	public class SendMessageConfPopup : MonoBehaviour {

		[SerializeField]
		SlideListItemBaseNonCollider m_FadeItem;
		
		[SerializeField]
		SlideListItemBaseNonCollider m_SlideItem;

		System.Action m_submitCallback;

		public void Init( System.Action submitCallback )
		{
			m_submitCallback = submitCallback;
			
			Transform l_popupViewTrans = UiController.GetInstance().PopupViewTrans;
			this.gameObject.transform.parent = l_popupViewTrans;
			this.gameObject.transform.localPosition = Vector3.zero;
			
			Transform l_itemCameraTrans = l_popupViewTrans.FindChild( "PopupCamera" );
			Camera l_itemCamera = l_itemCameraTrans.GetComponent<Camera>();
			
			this.gameObject.SetActive( true );
			
			if( m_FadeItem )
			{
				exSpriteBorder sprite = m_FadeItem.GetComponent<exSpriteBorder>();
				
				if( sprite != null )
				{
					Color col = sprite.color;
					// The fade item is shown only when it carries an exSpriteBorder, and that
					// sprite's current alpha is passed to Init.
					m_FadeItem.Init( null, m_FadeItem.transform.localPosition, 1, false, false, col.a, l_itemCamera );
					m_FadeItem.Show( true );
				}
			}

			// show SlideBoard
			if( m_SlideItem )
			{
				m_SlideItem.Init( null, m_SlideItem.transform.localPosition, 1, false, true, 1.0f, l_itemCamera );
				m_SlideItem.Show( true );
			}
		}

		public void OnTouchSubmitButton()
		{
			m_submitCallback();

			m_FadeItem.Hide( true );
			m_SlideItem.Hide( true, () => { Destroy( this.gameObject ); } );
		}

		public void OnTouchCloseButton()
		{
			m_FadeItem.Hide( true );
			m_SlideItem.Hide( true, () => { Destroy( this.gameObject ); } );
		}
	} // class SendMessageConfPopup
} // namespace Tallafen.Status
